using System;
using System.ComponentModel;

namespace MIROLIX.IO
{
    /// <summary>
    /// A device reached over the network by host name and port. Both properties notify on change.
    /// </summary>
    public class MIROLIX_Device_IP : MIROLIX_Device, INotifyPropertyChanged
    {
        #region Public Properties


        public String HostName
        {
            set { if (m_sHostName != value)
                {
                    m_sHostName = value;
                    FirePropertyChanged("HostName");
                } 
            }
            get { return m_sHostName; }
        }

        public uint Port
        {
            set { if (m_nPort != value)
                {
                    m_nPort = value;
                    FirePropertyChanged("Port");
                } 
            }
            get { return m_nPort; }
        }
        #endregion


        #region Protected Properties
        protected String m_sHostName = "";
        protected uint m_nPort = 5084;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of Device.
        /// </summary>
        public MIROLIX_Device_IP()
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Bypasses the property, so no PropertyChanged is raised, which suits initial setup before
        /// binding.
        /// </summary>
        public void setHostName(String sHostName)
        {
            m_sHostName = sHostName;
        }

        /// <summary>
        /// Like setHostName, this sets the field without notification.
        /// </summary>
        public void setPort(uint nPort)
        {
            m_nPort = nPort;
        }
        #endregion
    }     //close public MIROLIX_Device_IP
}

namespace MIROLIX.Net
{
    /// <summary>
    /// Observable status counters for the socket server. Each setter notifies only when the value
    /// changes.
    /// </summary>
    public class MIROLIX_SocketServerStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(String sPropertyName)
        {
            // Unlike the device class, handler exceptions propagate here to whoever set the
            // property.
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
                    // ServerStatus is assumed to be derived from ServerState, so bindings to it
                    // are refreshed as well.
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
        /// Defaults to the time this object was created, not when the server starts, unless it is
        /// set.
        /// </summary>
        private DateTime m_dtRunningSince = DateTime.Now;
        private int m_nBytesIn;
        private int m_nBytesOut;
        private int m_nClientCount;
        private int m_nMessagesProcessed;
        private eMIROLIX_ServerState m_eServerState;

        #endregion



    }
}
