/*
 * Holds the identity and status of a device as properties, and each setter raises PropertyChanged
 * only when the value actually changes, except RequiresRegistration, which never notifies. The
 * lifecycle methods give default results for subclasses to build on. start sets Started to true.
 * stop calls the virtual disconnect and then clears Started. connect, reconnect and disconnect
 * report success without doing any I/O. toXml and fromXml are empty, so a subclass must override
 * them to persist any state.
 */
using System;
using System.Xml;
using System.Data.OleDb;
using System.ComponentModel;

using MIROLIX.Helpers;

namespace MIROLIX.IO
{
    /// <summary>
    /// Base class for a data device.  The methods defined here are overwritten for custom data i/o behavior.
    /// </summary>
    public class MIROLIX_Device : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so a failing listener cannot break a
        /// property setter.
        /// </summary>
        public void FirePropertyChanged(String sPropertyName)
        {
            // When no handler is attached, nothing is raised. When one handler throws, the
            // handlers after it in the invocation list are not called, because the single try
            // wraps the whole multicast call.
            if (PropertyChanged != null)
                try
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
                }
                catch { }
        }

        #endregion

        #region Public Properties
        public bool Started
        {
            set 
            {
                // Comparing before assigning keeps repeated assignments quiet. For example,
                // setting Started to true twice raises one PropertyChanged, on the first call
                // only.
                if (value != m_bStarted)
                {
                    m_bStarted = value;
                    this.FirePropertyChanged("Started");
                }
            }
            get { return m_bStarted; }
        }
        public String LastLoginResult
        {
            set
            {
                // String != compares contents, not references, so assigning an equal string from
                // another source raises no event.
                if (value != m_sLastLoginResult)
                {
                    m_sLastLoginResult = value;
                    this.FirePropertyChanged("LastLoginResult");
                }
            }
            get { return m_sLastLoginResult; }
        }
        /// <summary>
        /// Unlike the other properties, this one does not raise PropertyChanged when set.
        /// </summary>
        public bool RequiresRegistration {
            set { m_bRequiresRegistration = value; }
            get { return m_bRequiresRegistration; } }
        /// <summary>
        /// The property name passed to FirePropertyChanged must match the property itself, so that
        /// bound listeners refresh the right value.
        /// </summary>
        public int DeviceId
        {
            set
            {
                if (value != m_nDeviceId)
                {
                    m_nDeviceId = value;
                    this.FirePropertyChanged("DeviceId");
                }
            }
            get { return m_nDeviceId; }
        }
        public int GroupId
        {
            set
            {
                if (value != m_nGroupId)
                {
                    m_nGroupId = value;
                    this.FirePropertyChanged("GroupId");
                }
            }
            get { return m_nGroupId; }
        }
        public String GroupDescription
        {
            set
            {
                if (value != m_sGroupDescription)
                {
                    m_sGroupDescription = value;
                    this.FirePropertyChanged("GroupDescription");
                }
            }
            get { return m_sGroupDescription; }
        }
        public String DeviceType
        {
            set
            {
                if (value != m_sDeviceType)
                {
                    m_sDeviceType = value;
                    this.FirePropertyChanged("DeviceType");
                }
            }
            get { return m_sDeviceType; }
        }
        public String DeviceStartedDescription
        {
            set
            {
                if (value != m_sDeviceStartedDescription)
                {
                    m_sDeviceStartedDescription = value;
                    this.FirePropertyChanged("DeviceStartedDescription");
                }
            }
            get { return m_sDeviceStartedDescription; }
        }
        public String Name
        {
            set
            {
                if (value != m_sName)
                {
                    m_sName = value;
                    this.FirePropertyChanged("Name");
                }
            }
            get { return m_sName; }
        }
        public String Comment
        {
            set
            {
                if (value != m_sComment)
                {
                    m_sComment = value;
                    this.FirePropertyChanged("Comment");
                }
            }
            get { return m_sComment; }
        }
        public MIROLIX_EventLogger EventLogger
        {
            set { m_pEventLogger = value; }
            get { return m_pEventLogger; }
        }
        public const String STR_DEFAULTNAME = "Fixed RFID Reader";
        #endregion

        #region Protected Properties
        protected String m_sName = STR_DEFAULTNAME;
        /// <summary>
        /// DeviceId and GroupId start at -1. Setting either to -1 first raises no event, while any
        /// other first value raises one.
        /// </summary>
        protected int m_nDeviceId = -1;
        protected int m_nGroupId = -1;
        protected String m_sGroupDescription = "";
        protected MIROLIX_EventLogger m_pEventLogger;
        #endregion

        #region Private Properties
        private bool m_bStarted = false;
        private String m_sComment = "";
        private String m_sDeviceStartedDescription = "";
        private String m_sDeviceType = "";
        private String m_sLastLoginResult = "";
        /// <summary>
        /// Registration is assumed to be required until a caller sets this to false.
        /// </summary>
        private bool m_bRequiresRegistration = true;
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new instance of Device.
        /// </summary>
        public MIROLIX_Device()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Used to create the document to serialize the device.
        /// </summary>
        public virtual void toXml(XmlWriter pXmlWriter)
        {
        }
        /// <summary>
        /// Restore the state from the XmlNode provided. 
        /// </summary>
        public virtual void fromXml(XmlNode pNode)
        {
        }

        /// <summary>
        /// Connects the device to the desktop.
        /// </summary>
        public bool connect()
        {
            // connect is not virtual, so calls through a base-class reference always run this body
            // and return true.
            bool bSuccessful = true;
            return bSuccessful;
        }

        /// <summary>
        /// By default this reports success without touching any connection. A subclass that holds a
        /// link must override it to reconnect for real.
        /// </summary>
        public virtual bool reconnect()
        {
            bool bSuccessful = true;
            return (bSuccessful);
        }


        /// <summary>
        /// Disconnects the device from the desktop.
        /// </summary>
        public virtual bool disconnect()
        {
            bool bSuccessful = true;
            return (bSuccessful);
        }

        /// <summary>
        /// Begins sending data to the device.
        /// </summary>
        public virtual bool start()
        {
            bool bSuccessful = true;
            try
            {
                // Goes through the property rather than the field, so PropertyChanged fires when
                // the device was not already started.
                this.Started = true;
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                bSuccessful = false;
            }
            return (bSuccessful);
        }

        /// <summary>
        /// restart is empty here and does not call stop or start, so Started is unchanged unless a
        /// subclass does more.
        /// </summary>
        public virtual void restart()
        {
        }

        public virtual bool restartDevice()
        {
            // By default this returns false, unlike the other lifecycle methods, which return
            // true.
            return false;
        }

        /// <summary>
        /// Stops the destination device from receiving data.  
        /// </summary>
        public virtual bool stop()
        {
            bool bSuccessful = true;
            try
            {
                // Because disconnect is virtual, a subclass override runs here, and its return
                // value becomes the result of stop.
                bSuccessful = this.disconnect();
            }
            catch (Exception pEx)
            {
                bSuccessful = false;
                EventLogger.logException(pEx);
            }
            finally
            {
                // The finally block clears Started even when disconnect returns false or throws,
                // so after any call to stop the device reads as not started.
                this.Started = false;
            }
            return (bSuccessful);
        }

        #endregion
    }     //close public MIROLIX_Device
}
