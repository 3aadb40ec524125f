/*
 * Holds the server's state and running counters for data binding. Each setter raises
 * PropertyChanged only when the new value differs from the stored one, so assigning the same value
 * twice notifies once. Writers such as TPC_MsgHandler lock the instance around increments, because
 * ++ reads the property and then sets it, and two threads doing this unguarded could lose a count.
 */
using System;
using System.ComponentModel;

namespace MIROLIX.Net
{
    public class MIROLIX_SocketServerStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(String sPropertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }


        public eMIROLIX_ServerState ServerState
        {
            set
            {
                if (value != m_eServerState)
                {
                    m_eServerState = value;
                    this.FirePropertyChanged("ServerState");
                    // A state change also raises a change for the name "ServerStatus", which no
                    // property of this class declares.
                    this.FirePropertyChanged("ServerStatus");
                }
            }
            get { return m_eServerState; }
        }

        public DateTime RunningSince
        {
            set
            {
                if (value != m_dtRunningSince)
                {
                    m_dtRunningSince = value;
                    this.FirePropertyChanged("RunningSince");
                }
            }
            get { return m_dtRunningSince; }
        }
        /// <summary>
        /// The counters are int; in the default unchecked context, adding past Int32.MaxValue wraps
        /// to a negative number.
        /// </summary>
        public int BytesIn
        {
            set
            {
                if (value != m_nBytesIn)
                {
                    m_nBytesIn = value;
                    this.FirePropertyChanged("BytesIn");
                }
            }
            get { return m_nBytesIn; }
        }
        public int BytesOut
        {
            set
            {
                if (value != m_nBytesOut)
                {
                    m_nBytesOut = value;                    
                    this.FirePropertyChanged("BytesOut");
                }
            }
            get { return m_nBytesOut; }
        }
        public int ClientCount
        {
            set
            {
                if (value != m_nClientCount)
                {
                    m_nClientCount = value;
                    this.FirePropertyChanged("ClientCount");
                }
            }
            get { return m_nClientCount; }
        }
        public int MessagesProcessed
        {
            set
            {
                if (value != m_nMessagesProcessed)
                {
                    m_nMessagesProcessed = value;
                    this.FirePropertyChanged("MessagesProcessed");
                }
            }
            get { return m_nMessagesProcessed; }
        }

        public MIROLIX_SocketServerStatus()
        {
        }

        #region Private Variables

        /// <summary>
        /// Starts at the local time at which the object is built, not at the time the server
        /// starts, unless a caller sets it.
        /// </summary>
        private DateTime m_dtRunningSince = DateTime.Now;
        private int m_nBytesIn;
        private int m_nBytesOut;
        private int m_nClientCount;
        private int m_nMessagesProcessed;
        /// <summary>
        /// Starts at the enum's zero value until a setter changes it.
        /// </summary>
        private eMIROLIX_ServerState m_eServerState;

        #endregion



    }
}
