using System;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// Progress of a long operation, as a step out of a maximum and a message.
    /// </summary>
    public class MIROLIX_Progress_EventArgs : EventArgs
    {
        private string m_sProgressMessage = "";
        private int m_nCurrentStep;
        private int m_nMaxProgress;

        public string ProgressMessage
        {
            get { return m_sProgressMessage; }
            set { m_sProgressMessage = value; }
        }

        public int CurrentStep
        {
            get { return m_nCurrentStep; }
            set { m_nCurrentStep = value; }
        }

        public int MaxProgress
        {
            get { return m_nMaxProgress; }
            set { m_nMaxProgress = value; }
        }
    }

    public delegate void MIROLIX_ProgressEvent(object sender, MIROLIX_Progress_EventArgs e);

    /// <summary>
    /// Passes progress reports of an operation on to whoever listens.
    /// </summary>
    public class MIROLIX_ProgressNotifier
    {
        public event MIROLIX_ProgressEvent OnProgressMade;
        public event MIROLIX_ProgressEvent OnProgressComplete;

        public void ProgressMade(object sender, MIROLIX_Progress_EventArgs e)
        {
            if (OnProgressMade != null)
            {
                OnProgressMade(sender, e);
            }
        }

        /// <summary>
        /// Reports the end of the operation with a closing message.
        /// </summary>
        public void ProgressComplete(object sender, string sMessage)
        {
            if (OnProgressComplete != null)
            {
                MIROLIX_Progress_EventArgs e = new MIROLIX_Progress_EventArgs();
                e.ProgressMessage = sMessage;
                OnProgressComplete(sender, e);
            }
        }
    }
}
