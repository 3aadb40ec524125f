using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace MIROLIX.Helpers
{
    public class TextBoxTraceListener : TraceListener
    {
        TextBox m_pTextBoxControl;
        StringSendDelegate m_dInvokeWrite;

        private delegate void StringSendDelegate(string sMessage);

        public TextBoxTraceListener(TextBox pTextBox)
        {
            m_pTextBoxControl = pTextBox;
            m_dInvokeWrite = new StringSendDelegate(SendString);
        }

        public override void Write(string sMessage)
        {
            // From another thread, Invoke runs SendString on the textbox's UI thread and blocks the
            // caller until it returns. Without a handle, before the textbox is shown or after it
            // is disposed, no thread owns it and the text is appended here.
            if (m_pTextBoxControl.InvokeRequired)
            {
                m_pTextBoxControl.Invoke(m_dInvokeWrite, new object[] { sMessage });
            }
            else
            {
                SendString(sMessage);
            }
        }

        public override void WriteLine(string sMessage)
        {
            Write(sMessage + Environment.NewLine);
        }

        private void SendString(string sMessage)
        {
            // Text is appended to and never trimmed.
            m_pTextBoxControl.Text += sMessage;
        }

    }
}
