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
            // Invoke runs SendString on the textbox's UI thread and blocks the caller until it
            // returns. It throws if the textbox handle does not exist yet.
            m_pTextBoxControl.Invoke(m_dInvokeWrite, new object[] { sMessage });
        }

        public override void WriteLine(string sMessage)
        {
            m_pTextBoxControl.Invoke(m_dInvokeWrite, new object[] { sMessage + Environment.NewLine });            
        }

        private void SendString(string sMessage)
        {
            // Text is appended to and never trimmed.
            m_pTextBoxControl.Text += sMessage;
        }

    }
}
