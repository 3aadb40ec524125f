/*
 * Stores a network device's host name and port; the property setters call FirePropertyChanged only
 * when the value actually changes.
 */
using System;
using System.ComponentModel;

namespace MIROLIX.IO
{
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
        /// <summary>
        /// Port used until a new one is set.
        /// </summary>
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
        /// Assigns the field directly, so unlike the HostName property no change notification is
        /// raised even for a new value.
        /// </summary>
        public void setHostName(String sHostName)
        {
            m_sHostName = sHostName;
        }

        /// <summary>
        /// Likewise sets the port with no change notification.
        /// </summary>
        public void setPort(uint nPort)
        {
            m_nPort = nPort;
        }
        #endregion
    }     //close public MIROLIX_Device_IP
}
