/*
 * A base data provider holds its type, its list of data sources, its data set filter list, a
 * license manager, an event logger and a last browsed directory. Several setters raise
 * PropertyChanged, and each of these only does so when the value actually changes. Subclasses must
 * override _createAvailableDataSources, because the base version throws. cleanupHandlers passes
 * the cleanup on to each data source in the list. A small event args class carries the data set
 * that was selected.
 */
using System;
using System.ComponentModel;
using MIROLIX.Helpers;
using System.Windows.Forms;
using TP_Connect.OEM;

namespace MIROLIX.Data
{
    /// <summary>
    /// The constructor only takes the data set, so isSourceDataSet keeps its initial value of true.
    /// </summary>
    public class MIROLIX_DataSetSelected_EventArgs : EventArgs
    {
        private MIROLIX_DataSet m_pDataSet;
        private bool m_bIsSourceDataSet = true;

        public MIROLIX_DataSet DataSetSelected
        {
            get { return m_pDataSet; }
        }

        public bool isSourceDataSet
        {
            get { return m_bIsSourceDataSet; }
        }

        public MIROLIX_DataSetSelected_EventArgs(MIROLIX_DataSet pDataSetSelected)
        {
            m_pDataSet = pDataSetSelected;
        }
    }

    public class MIROLIX_DataProvider : INotifyPropertyChanged
    {
        protected IPTS_LicenseMgr_AddClients m_pIAppLicenseMgr;
        protected eMIROLIX_DataProviderType m_eProviderType;
        private BindingList<MIROLIX_DataSource> m_aDsnList;
        private MIROLIX_EventLogger m_pEventLogger;
        private string m_sLastSelectedDirectory;
        /// <summary>
        /// used to store a default file browse location
        /// </summary>
        public string LastSelectedDirectory
        {
            get { return m_sLastSelectedDirectory; }
            // Comparing before assigning keeps bound listeners from getting events for values that
            // did not change.
            set { if (value != m_sLastSelectedDirectory) { m_sLastSelectedDirectory = value; FirePropertyChanged("LastSelectedDirectory"); } }
        }

        public IPTS_LicenseMgr_AddClients IAppLicenseMgr
        {
            get { return m_pIAppLicenseMgr; }
            set { if (value != m_pIAppLicenseMgr) { m_pIAppLicenseMgr = value; FirePropertyChanged("IAppLicenseMgr"); } }
        }

        public MIROLIX_EventLogger EventLogger
        {
            // Created on first read, so the getter never returns null; assigning null just makes
            // the next read create a new logger.
            get
            {
                if (m_pEventLogger == null)
                {
                    m_pEventLogger = new MIROLIX_EventLogger();
                }
                return m_pEventLogger;
            }
            set { m_pEventLogger = value; }
        }

        public eMIROLIX_DataProviderType ProviderType
        {
            get { return m_eProviderType; }
            set { if (value != m_eProviderType) { m_eProviderType = value; FirePropertyChanged("ProviderType"); } }
        }

        public String Name
        {
            // Derived from the provider type on each read, so it follows ProviderType but raises
            // no change event of its own.
            get { return m_eProviderType.ToString(); }
        }

        public MIROLIX_DataProvider Self
        {
            get { return this; }
        }

        public BindingList<MIROLIX_DataSource> DSNList
        {
            get { return m_aDsnList; }
            set { m_aDsnList = value; }
        }

        protected MIROLIX_DataProviderFilterList m_eDSNFilterList;
        public MIROLIX_DataProviderFilterList DSNFilterList
        {
            get { return m_eDSNFilterList; }
            set { m_eDSNFilterList = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Any exception thrown by a handler is swallowed. Because a multicast delegate stops at
        /// the first handler that throws, handlers after that one miss the notification.
        /// </summary>
        public void FirePropertyChanged(string sPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                try
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
                }
                catch
                {
                }
            }
        }

        public MIROLIX_DataProvider(eMIROLIX_DataProviderType eType)
        {
            m_eProviderType = eType;
        }

        /// <summary>
        /// Throws in the base class, so calling it on a provider type that does not override it
        /// fails.
        /// </summary>
        protected virtual void _createAvailableDataSources()
        {
            throw new System.Exception("This method must be overridden");
        }

        public virtual void cleanupHandlers()
        {
            // A provider whose DSNList was never set has nothing to clean up.
            if (m_aDsnList == null)
            {
                return;
            }

            foreach (MIROLIX_DataSource pDSource in DSNList)
            {
                pDSource.cleanupHandlers();
            }
        }
    }
}
