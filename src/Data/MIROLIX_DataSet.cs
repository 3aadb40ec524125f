/*
 * Holds a table of rows and columns that bound UI can watch for property changes, that can be
 * filtered, merged from a source table through field mappings, and saved to or read from XML.
 * Property setters raise PropertyChanged, and the instance listens to that event itself, so a new
 * RawDataSet can rebuild the column list. During a sync, beginUpdateMode deletes rows for
 * Overwrite, then MIROLIX_Merge walks the source rows and picks or creates destination rows by
 * update type. _mergeRowValues copies each mapped field through getDestinationValue, while image,
 * signature and binary fields are written to files in the options' binary folder or stored as
 * bytes or Base64. Progress goes to notifiers, per-row results go out through AlertEvent, and most
 * failures are logged instead of thrown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using MIROLIX.IO;
using MIROLIX.Helpers;
using TP_Connect.OEM;

namespace MIROLIX.Data
{
    #region "MIROLIX_DataSet Class"
    /// <summary>
    /// Derives from DataTable, so Rows, Columns, Select, NewRow and PrimaryKey inside this class
    /// act on this table itself. The INotifyPropertyChanged event is declared further down and
    /// raised through FirePropertyChanged.
    /// </summary>
    public class MIROLIX_DataSet : System.Data.DataTable, System.ComponentModel.INotifyPropertyChanged
    {
        #region "Local Declarations"

        #region "Constants"

        #region "Public"
        /// <summary>
        /// Element and attribute names for the XML form. Within this class, toXml writes the
        /// dsnindex attribute, and keyFieldsToXml, fromXml and keyFieldsFromXml use the keyfields
        /// element with its primarykey attribute.
        /// </summary>
        public static string XML_ELE_KEYFIELDS = "keyfields";
        public static string XML_ELE_COLUMNS = "columns";
        public static string XML_ELE_COLUMN = "column";
        public static string XML_ATTRIB_DSNINDEX = "dsnindex";
        public static string XML_ATTRIB_TABLE = "table";
        public static string XML_ATTRIB_INDEX = "index";
        public static string XML_ATTRIB_PRIMARYKEY = "primarykey";
        public static string XML_ATTRIB_WIDTH = "width";

        /// <summary>
        /// Keys into DataColumn.ExtendedProperties. The merge reads datatype (an
        /// eMIROLIX_ColExtendedProps_TPDataTypes value) and odbcdatatype (an
        /// eMIROLIX_ColExtendedProps_ODBCDataTypes value) from source columns to decide whether a
        /// field is stored as text, as a file on disk, or as bytes or Base64.
        /// </summary>
        public static string COL_EXTENDEDPROP_DATATYPE = "datatype";
        public static string COL_EXTENDEDPROP_FIELDINDEX = "fieldindex";
        public static string COL_EXTENDEDPROP_ODBCDATATYPE = "odbcdatatype";
        public static string COL_EXTENDEDPROP_INCLUDEINMERGE = "includeinmerge";
        public static string COL_EXTENDEDPROP_NONMAPPABLE = "nonmappable";
        #endregion

        #region "Protected"
        protected bool m_bAllowDataColumnOptimization = true;
        protected bool m_bApplyDataLimitsDuringMerge = true;
        #endregion

        #region "Private"
        /// <summary>
        /// When a source cell holds exactly this string, getDestinationValue returns the
        /// destination cell's current value unchanged, whatever action the mapping specifies.
        /// </summary>
        public const string STR_RETAIN_DESTVALUE = "RETAIN_DEST_VALUE";
        public const string BIN_DATA_SUBFOLDER = "\\Bin";
        /// <summary>
        /// Prefix for keys generated during a merge when a source row has no primary key value. The
        /// prefix is followed by the NextDummyPrimaryKeyValue counter, and _isDummyKeyValue
        /// recognises these values by the same prefix.
        /// </summary>
        public const string STR_DUMMYKEYVALUE_PREFIX = "PTSDPK";
        #endregion

        #endregion

        #region "Variables"

        #region "Protected"
        protected IPTS_LicenseMgr_AddClients m_pIAppLicenseMgr;

        protected string m_sName;
        protected string m_sFieldsHeaderName = "Fields";
        /// <summary>
        /// The default of -1 on these fields is the "not set" value. MIROLIX_Merge treats
        /// MaxRowsToSync below zero as having no row limit.
        /// </summary>
        protected int m_nSelectStartRow = -1;
        protected int m_nSelectDataLimit = -1;
        protected int m_nSortByFieldIndex = -1;
        protected int m_nMaxRowsToSync = -1;
        protected int m_nProcessId = -1;
        protected MIROLIX_DataSource m_pDataSource;
        protected object m_pRawDataSet;

        protected bool m_bDataGridVisible;
        protected bool m_bDataGridEditable;
        protected bool m_bAutoRefreshFieldList;   //Automatically refresh field list when RawDataset property changes
        protected bool m_bAdvancedMappingsAvailable = true;
        protected bool m_bPreserveCachedRows;
        protected bool m_bRowsAreDeletable = true;
        protected bool m_bDataChanged;
        protected bool m_bDataLimitsAppliedDuringRefreshData;
        protected bool m_bLiveModeKeyFields;
        protected bool m_bForceDestinationPreload;

        protected eMIROLIX_SortBy m_eSortByType;

        protected MIROLIX_ProgressNotifier m_pNotifier_RefreshDataProgress;

        protected MIROLIX_DataSet_Options m_pOptions;

        /// <summary>
        /// Set by handleCancelRefresh and checked once per source row in MIROLIX_Merge, where a
        /// true value stops the loop before the next row is merged.
        /// </summary>
        protected bool m_bPendingCancel;

        private BindingSource m_pTableBindingSource;

        //Table indexing:
        protected DataColumn m_pUserPrimaryKey;

        protected Form m_pEditForm;
        protected MIROLIX_DataSet_Data_Viewer m_pDataViewerForm;

        protected MIROLIX_EventLogger m_pEventLogger;

        //Data update format settings:
        protected eMIROLIX_SyncUpdateType m_eSyncUpdateType;

        //Sync/merge member vars...
        protected MIROLIX_ProgressNotifier m_pSyncProgressNotifier;
        protected MIROLIX_ProgressNotifier m_pMergeProgressNotifier;

        protected bool m_bUpdateAtDataSource;

        protected string m_sUpdateModeBinDirectory;

        protected eMIROLIX_DataSetFilterType m_eDataFilterType;
        /// <summary>
        /// Created lazily by DataFilters, which also hooks ListChanged so that the filters are
        /// renumbered and their property changes bubble up as changes on this table.
        /// </summary>
        protected BindingList<MIROLIX_DataSetFilter> m_aDataFilters;

        /// <summary>
        /// The destination filters exposed as DataFilters_ForDestination. They can stay null.
        /// Unlike m_aDataFilters, this list is not hooked to ListChanged, so its FilterId values
        /// are never renumbered here.
        /// </summary>
        protected BindingList<MIROLIX_DataSetFilter> m_aDataFilters_ForDeleteMode;

        /// <summary>
        /// Lazily filled by UsedColumns with every column when it is empty.
        /// </summary>
        protected List<DataColumn> m_aUsedColumns;

        protected List<MIROLIX_SyncOverrideField> m_aSyncOverrideFields;

        /// <summary>
        /// The errors table is a schema clone of this table plus an Exception column. It is added
        /// to m_pErrorsDataSet the first time addRowToDataErrorsTable runs.
        /// </summary>
        protected DataTable m_pDataErrorsTable;
        protected DataSet m_pErrorsDataSet;

        /// <summary>
        /// When set, MIROLIX_Merge invents key values for source rows whose mapped key field is
        /// null or empty. m_nNextDummyKeyValue starts at 0 and grows by one on every read of
        /// NextDummyPrimaryKeyValue.
        /// </summary>
        protected bool m_bUseDummyPrimaryKeys;
        protected int m_nNextDummyKeyValue;

        //Flag to alert that fields from raw dataset are updated.
        protected bool m_bDataSetFieldListRefreshed;

        protected BindingList<MIROLIX_Field> m_aKeyFields;
        protected BindingList<MIROLIX_Alert> m_aAlerts;

        #endregion

        #endregion

        #endregion

        #region "Methods And Properties"

        #region "Constructors and Finalizers"

        public MIROLIX_DataSet()
        {
            // The base refreshFieldList does nothing. Because it is virtual, a derived override
            // runs here, before the derived constructor's own body has run.
            refreshFieldList();

            //Attach PropertyChanged event for ds:
            PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_handlePropChangedForRawDataObject);
            // Listens to its own event so that a change to RawDataSet can trigger refreshFieldList
            // when AutoRefreshFieldList is on. Removing the handler first keeps it from being
            // attached twice.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_handlePropChangedForRawDataObject);
        }

        public MIROLIX_DataSet(MIROLIX_DataSource pParentDataSource) : this()
        {
            // Chaining to this() means the field-list refresh and the self-subscription happen
            // before this line. The setter then raises PropertyChanged("DataSource") when the
            // value differs from the current one.
            this.DataSource = pParentDataSource;
        }

        #endregion

        #region "Events"
        #region "Event Handler Management"

        public event DataSet_DataRefresh_Complete DataRefreshComplete;

        public event MIROLIX_DataSetEvent DataSetEvent;

        public event MIROLIX_OnAlert AlertEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged(string sPropertyName)
        {
            // Once the constructor has attached its own handler, the event is not null, so each
            // call reaches m_bDataChanged. Exceptions from any subscriber are swallowed, so one
            // failing handler does not stop the flag from being set.
            if (this.PropertyChanged != null)
            {
                try
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sPropertyName));
                }
                catch { }
                m_bDataChanged = true;
            }
        }

        public void FireDataRefreshComplete()
        {
            if (DataRefreshComplete != null)
            {
                // The event arguments are passed as null, so subscribers must not dereference
                // them.
                this.DataRefreshComplete(this, null);
            }
        }

        /// <summary>
        /// Fires an 'Alert-Event' to the caller.
        /// Fires during data retrive and merge operations.
        /// </summary>
        /// <param name="eType">Alert-Type</param>
        /// <param name="pResult">Result of the operation.</param>
        /// <param name="nProcessId">Id of the process raising the alert.</param>
        public void FireAlert(eMIROLIX_AlertType eType, Object pResult, int nProcessId)
        {
            if (this.AlertEvent != null)
            {
                // MIROLIX_Merge passes 1 as the result for a row that was inserted, updated or
                // deleted, and 0 when no destination row matched.
                this.AlertEvent(this, new MIROLIX_DataSet_EventArgs(eType, pResult, nProcessId));
            }
        }
        #endregion
        #endregion

        #region "Properties"

        #region "Public Properties"

        /// <summary>
        /// Flag to alert that fields from raw dataset are updated.
        /// </summary>
        public bool DataSetFieldListRefreshed
        {
            get { return m_bDataSetFieldListRefreshed; }
            set { m_bDataSetFieldListRefreshed = value; }
        }

        public bool RowsAreDeletable
        {
            get { return m_bRowsAreDeletable; }
            set
            {
                // Like most setters below, this raises PropertyChanged only when the value
                // actually differs. Assigning the same value again notifies nobody.
                if (value != m_bRowsAreDeletable)
                {
                    m_bRowsAreDeletable = value;
                    FirePropertyChanged("RowsAreDeletable");
                }
            }
        }

        public bool ForceDestinationPreload
        {
            get { return m_bForceDestinationPreload; }
            set
            {
                m_bForceDestinationPreload = value;
            }
        }

        public BindingList<MIROLIX_Alert> Alerts
        {
            set
            {
                m_aAlerts = value;
                // Write-only. It also writes through to Options without a null check, so Options
                // must be assigned before this setter is used.
                this.Options.Alerts = value;
            }
        }

        public BindingSource TableBindingSource
        {
            get
            {
                // The binding source is created once. Its DataSource is reassigned to this table
                // on every get.
                if (m_pTableBindingSource == null)
                {
                    m_pTableBindingSource = new BindingSource();
                }
                m_pTableBindingSource.DataSource = this;
                return m_pTableBindingSource;
            }
        }

        /// <summary>
        /// Gets or sets the form used to edit the DataSet columns and keys
        /// </summary>
        public Form EditForm
        {
            get
            {
                return m_pEditForm;
            }
            set
            {
                m_pEditForm = value;
            }
        }

        public string Test
        {
            get
            {
                return "HHH";
            }
        }

        /// <summary>
        /// Returns a form allowing an editing of the DataSet data
        /// </summary>
        public MIROLIX_DataSet_Data_Viewer DataViewerForm
        {
            get
            {
                // Built on first access and pointed back at this table. The setter can replace the
                // form, and assigning null makes the next get build a fresh viewer.
                if (m_pDataViewerForm == null)
                {
                    m_pDataViewerForm = new MIROLIX_DataSet_Data_Viewer();
                    m_pDataViewerForm.DataSet = this;
                }
                return m_pDataViewerForm;
            }

            set
            {
                m_pDataViewerForm = value;
            }
        }

        /// <summary>
        /// If set to true, MIROLIX Pro will display the data grid for this DataSet on the Data tab.
        /// </summary>
        public bool DataGridVisible
        {
            get
            {
                return m_bDataGridVisible;

            }
            set
            {
                m_bDataGridVisible = value;
            }
        }

        /// <summary>
        /// If set to true, the data grid for this DataSet can be edited.
        /// </summary>
        public bool DataGridEditable
        {
            get
            {
                return m_bDataGridEditable;
            }
            set
            {
                m_bDataGridEditable = value;
            }
        }

        public bool DataLimitsAppliedDuringRefreshData
        {
            get
            {
                return m_bDataLimitsAppliedDuringRefreshData;
            }
        }

        public bool ApplyDataLimitsDuringMerge
        {
            get
            {
                return m_bApplyDataLimitsDuringMerge;
            }
            set
            {
                m_bApplyDataLimitsDuringMerge = value;
            }
        }

        public bool AllowDataColumnOptimization
        {
            get
            {
                return m_bAllowDataColumnOptimization;
            }
            set
            {
                m_bAllowDataColumnOptimization = value;
            }
        }

        public bool LiveModeKeyFields
        {
            get
            {
                return m_bLiveModeKeyFields;
            }
            set
            {
                m_bLiveModeKeyFields = value;
            }
        }

        public object RawDataSet
        {
            get
            {
                return m_pRawDataSet;
            }
            set
            {
                // Compares references, so only a different object raises "RawDataSet". That
                // notification reaches _handlePropChangedForRawDataObject, which rebuilds the
                // field list when AutoRefreshFieldList is true.
                if (value != m_pRawDataSet)
                {
                    m_pRawDataSet = value;
                    FirePropertyChanged("RawDataSet");
                }
            }
        }

        /// <summary>
        /// When the sync data-batches are created for this DataSet, the columns in the this.UsedColumns property will be used.  If this required, the DataSet should set this.UsedColumns in their refreshData() method.
        /// </summary>
        public List<DataColumn> UsedColumns
        {
            get
            {
                // Whenever the list is empty, it is filled with a snapshot of the current columns,
                // so a caller that clears it gets all columns back on the next read. Once it is
                // non-empty, columns added to the table later are not included automatically.
                if (m_aUsedColumns == null)
                {
                    m_aUsedColumns = new List<DataColumn>();
                }
                if (m_aUsedColumns.Count == 0)
                {
                    foreach (DataColumn pCol in Columns)
                    {
                        m_aUsedColumns.Add(pCol);
                    }
                }
                return m_aUsedColumns;
            }
            set
            {
                m_aUsedColumns = value;
            }
        }

        public List<MIROLIX_SyncOverrideField> SyncOverrideFields
        {
            get
            {
                if (m_aSyncOverrideFields == null)
                {
                    m_aSyncOverrideFields = new List<MIROLIX_SyncOverrideField>();
                }
                return m_aSyncOverrideFields;
            }
            set
            {
                m_aSyncOverrideFields = value;
            }
        }

        public MIROLIX_ProgressNotifier SyncProgressNotifier
        {
            get
            {
                if (m_pSyncProgressNotifier == null)
                {
                    m_pSyncProgressNotifier = new MIROLIX_ProgressNotifier();
                }
                return m_pSyncProgressNotifier;
            }
            set
            {
                m_pSyncProgressNotifier = value;
            }
        }

        public MIROLIX_ProgressNotifier MergeProgressNotifier
        {
            get
            {
                if (m_pMergeProgressNotifier == null)
                {
                    m_pMergeProgressNotifier = new MIROLIX_ProgressNotifier();
                }
                return m_pMergeProgressNotifier;
            }
            set
            {
                m_pMergeProgressNotifier = value;
            }
        }

        public MIROLIX_DataSource DataSource
        {
            get
            {
                if (m_pDataSource == null)
                {
                    // With no data source assigned, a placeholder with a null provider is created
                    // and kept. No PropertyChanged is raised on this path, and toXml reads
                    // DsnIndex from this placeholder.
                    m_pDataSource = new MIROLIX_DataSource((MIROLIX_DataProvider)null);
                }
                return m_pDataSource;
            }
            set
            {
                if (value != m_pDataSource)
                {
                    m_pDataSource = value;
                    FirePropertyChanged("DataSource");
                }
            }
        }

        public DataColumn User_Primary_Key
        {
            get
            {
                return m_pUserPrimaryKey;
            }
            set
            {
                // User_Primary_Key is separate from DataTable.PrimaryKey. The XML methods read and
                // write this column, while MIROLIX_Merge looks rows up through PrimaryKey.
                if (value != m_pUserPrimaryKey)
                {
                    m_pUserPrimaryKey = value;
                    FirePropertyChanged("User_Primary_Key");
                }
            }
        }

        public MIROLIX_ProgressNotifier RefreshDataProgessNotifier
        {
            get
            {
                if (m_pNotifier_RefreshDataProgress == null)
                {
                    m_pNotifier_RefreshDataProgress = new MIROLIX_ProgressNotifier();
                }
                return m_pNotifier_RefreshDataProgress;
            }
        }

        public MIROLIX_EventLogger EventLogger
        {
            get
            {
                if (m_pEventLogger == null)
                {
                    m_pEventLogger = new MIROLIX_EventLogger();
                }
                return m_pEventLogger;
            }
            set
            {
                m_pEventLogger = value;
            }
        }

        public IPTS_LicenseMgr_AddClients IAppLicenseMgr
        {
            get
            {
                return m_pIAppLicenseMgr;
            }
            set
            {
                m_pIAppLicenseMgr = value;
            }
        }

        public bool AdvancedMappingsAvailable
        {
            get
            {
                return m_bAdvancedMappingsAvailable;
            }
        }

        public BindingList<MIROLIX_Field> KeyFields
        {
            get
            {
                if (m_aKeyFields == null)
                {
                    m_aKeyFields = new BindingList<MIROLIX_Field>();
                }
                return m_aKeyFields;
            }
        }

        public BindingList<MIROLIX_DataSetFilter> DataFilters
        {
            get
            {
                // After the first get the list always exists. Hooking ListChanged here makes every
                // add, change or removal run _handleFiltersChanged.
                if (m_aDataFilters == null)
                {
                    m_aDataFilters = new BindingList<MIROLIX_DataSetFilter>();
                    m_aDataFilters.ListChanged -= new ListChangedEventHandler(_handleFiltersChanged);
                    m_aDataFilters.ListChanged += new ListChangedEventHandler(_handleFiltersChanged);
                }
                return m_aDataFilters;
            }
        }

        public BindingList<MIROLIX_DataSetFilter> DataFilters_ForDestination
        {
            get
            {
                // May be null until applyDynamicDataFilter_ForDestination(DataColumn, string) or
                // the setter assigns a list.
                return m_aDataFilters_ForDeleteMode;
            }
            set
            {
                m_aDataFilters_ForDeleteMode = value;
            }
        }

        private void _handleFiltersChanged(Object sender, ListChangedEventArgs e)
        {
            if (!(sender is BindingList<MIROLIX_DataSetFilter>))
            {
                return;
            }

            BindingList<MIROLIX_DataSetFilter> pFilterList = sender as BindingList<MIROLIX_DataSetFilter>;
            if (pFilterList == null)
            {
                return;
            }

            // Removals and resets skip this block but still fall through to the renumbering below.
            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemChanged)
            {
                int nNewIndex = e.NewIndex;
                MIROLIX_DataSetFilter pFilter = pFilterList[nNewIndex];

                if (pFilter == null)
                {
                    return;
                }

                //Dynamically handle changes that occur for filter properties...
                pFilter.PropertyChanged -= new PropertyChangedEventHandler(_handleFilterPropertyChanged);
                // ItemChanged can arrive many times for the same filter. Removing before adding
                // keeps exactly one subscription per filter.
                pFilter.PropertyChanged += new PropertyChangedEventHandler(_handleFilterPropertyChanged);

                //value change for FilterField in DataSetEdit isn't causing property changed immediately.
                if (pFilter.FilterField != null && (pFilter.FieldIndex != pFilter.FilterField.Ordinal))
                {
                    // Keeps the stored field index in step with the column's current position in
                    // this table.
                    pFilter.FieldIndex = pFilter.FilterField.Ordinal;
                }
            }

            //Re-number the filters to keep them in order.
            int i = 1;
            // Numbers the filters 1..n in list order. For example, with three filters numbered 1,
            // 2 and 3, removing the middle one leaves ids 1 and 2. A new filter added with id -1
            // gets its list position.
            foreach (MIROLIX_DataSetFilter pFilter in DataFilters)
            {
                pFilter.FilterId = i++;
            }
        }

        private void _handleFilterPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any filter is reported on this table under one name,
            // "DataSetFilters".
            FirePropertyChanged("DataSetFilters");
        }

        /// <summary>
        /// Gets or sets type of filtering to be done on the dataset as an eMIROLIX_DataSetFilterType enum values (AND, OR)
        /// </summary>
        public eMIROLIX_DataSetFilterType FilterType
        {
            get
            {
                return m_eDataFilterType;

            }
            set
            {
                if (value != m_eDataFilterType)
                {
                    m_eDataFilterType = value;
                    FirePropertyChanged("FilterType");
                }
            }
        }

        /// <summary>
        /// Gets or sets type of synchronization to use on just this data set or to override the menu based one. Overwrite, Append, Update Existing, Clear %Existing (as an eMIROLIX_SyncUpdateType enum values)
        /// </summary>
        public eMIROLIX_SyncUpdateType SyncUpdateType
        {
            get
            {
                return m_eSyncUpdateType;
            }
            set
            {
                // Besides its own name, the setter also announces "UpdateExisting", so bindings on
                // that property refresh too.
                if (value != m_eSyncUpdateType)
                {
                    m_eSyncUpdateType = value;
                    FirePropertyChanged("SyncUpdateType");
                    FirePropertyChanged("UpdateExisting");
                }
            }
        }

        public DataTable DataErrorsTable
        {
            get
            {
                if (m_pDataErrorsTable == null)
                {
                    // Clone copies the columns and constraints but no rows. The copy is taken on
                    // first access, so column changes made afterwards do not reach the errors
                    // table.
                    m_pDataErrorsTable = this.Clone();
                    //Columns needed to give out as an error-dataset
                    m_pDataErrorsTable.Columns.Add("Exception");
                }
                return m_pDataErrorsTable;
            }
        }

        public DataSet ErrorsDataSet
        {
            get
            {
                if (m_pErrorsDataSet == null)
                {
                    m_pErrorsDataSet = new DataSet();
                    // Constraint checks are off, so error rows can be kept even where they would
                    // break keys or relations.
                    m_pErrorsDataSet.EnforceConstraints = false;
                }
                return m_pErrorsDataSet;
            }
        }

        public bool HasDataErrors
        {
            get
            {
                // Reads the field directly, so asking this question does not create the errors
                // table.
                if ((m_pDataErrorsTable != null) && (m_pDataErrorsTable.Rows.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        public bool UpdateAtDataSource
        {
            get
            {
                return m_bUpdateAtDataSource;
            }
            set
            {
                if (value != m_bUpdateAtDataSource)
                {
                    m_bUpdateAtDataSource = value;
                    FirePropertyChanged("UpdateAtDataSource");
                }
            }
        }

        public bool AutoRefreshFieldList
        {
            get
            {
                return m_bAutoRefreshFieldList;
            }
            set
            {
                if (value != m_bAutoRefreshFieldList)
                {
                    m_bAutoRefreshFieldList = value;
                    FirePropertyChanged("AutoRefreshFieldList");
                }
            }
        }

        public bool PreserveCachedRows
        {
            get
            {
                return m_bPreserveCachedRows;
            }
            set
            {
                if (value != m_bPreserveCachedRows)
                {
                    m_bPreserveCachedRows = value;
                    FirePropertyChanged("PreserveCachedRows");
                }
            }
        }

        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                if (value != m_sName)
                {
                    m_sName = value;
                    FirePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Name of the fields heading used for a single record display
        /// </summary>
        public string FieldsHeaderName
        {
            get
            {
                return m_sFieldsHeaderName;
            }
            set
            {
                if (value != m_sFieldsHeaderName)
                {
                    m_sFieldsHeaderName = value;
                    FirePropertyChanged("FieldsHeaderName");
                }
            }
        }

        /// <summary>
        /// Gets the number of rows currently in the DataSet
        /// </summary>
        public int RecordCount
        {
            get
            {
                return this.Rows.Count;

            }
        }

        /// <summary>
        /// Gets or sets the maximum number of rows that can be merged from this DataSet.  -1 means no limit.
        /// </summary>
        public int MaxRowsToSync
        {
            get
            {
                return m_nMaxRowsToSync;
            }
            set
            {
                m_nMaxRowsToSync = value;
            }
        }

        /// <summary>
        /// Gets Set the process Id for this DataSet
        /// </summary>
        public int ProcessId
        {
            get
            {
                return m_nProcessId;

            }
            set
            {
                m_nProcessId = value;
            }
        }

        /// <summary>
        /// Gets or sets the starting row of the select (use with DataLimit to do a paging effect of adding a  scroll to the list)
        /// </summary>
        public int SelectStartRow
        {
            get
            {
                return m_nSelectStartRow;

            }
            set
            {
                if (value != m_nSelectStartRow)
                {
                    m_nSelectStartRow = value;
                    FirePropertyChanged("SelectStartRow");
                }
            }
        }

        /// <summary>
        /// Gets or sets max number of records can be returned for a select
        /// </summary>
        public int SelectDataLimit
        {
            get
            {
                return m_nSelectDataLimit;

            }
            set
            {
                if (value != m_nSelectDataLimit)
                {
                    m_nSelectDataLimit = value;
                    FirePropertyChanged("SelectDataLimit");
                }
            }
        }

        public int SortByFieldIndex
        {
            get { return m_nSortByFieldIndex; }
            set
            {
                if (value != m_nSortByFieldIndex)
                {
                    m_nSortByFieldIndex = value;
                    FirePropertyChanged("SortByFieldIndex");
                }
            }
        }

        public eMIROLIX_SortBy SortByType
        {
            get
            {
                return m_eSortByType;
            }
            set
            {
                if (value != m_eSortByType)
                {
                    m_eSortByType = value;
                    FirePropertyChanged("SortByType");
                }
            }
        }

        public string SortClause
        {
            get
            {
                string sSortClause = "";

                // With sbNoSort the clause is empty. Any other sort type gives ascending, and only
                // sbSortDescending switches it to desc.
                if (SortByType == eMIROLIX_SortBy.sbNoSort) return sSortClause;

                // The column is chosen by position. For example, with SortByFieldIndex 2 naming
                // the column "Qty" and a descending sort, the result is "Qty desc".
                DataColumn pSortByColumn = Columns[SortByFieldIndex];
                if (pSortByColumn == null) return sSortClause;

                string sOrder = "asc";
                if (SortByType == eMIROLIX_SortBy.sbSortDescending)
                {
                    sOrder = "desc";
                }

                return pSortByColumn.ColumnName + @" " + sOrder;

            }
        }

        /// <summary>
        /// Gets or sets a structure of storing the rest of the generic DataSet options that are not properties of the DataSet itself
        /// </summary>
        public MIROLIX_DataSet_Options Options
        {
            get
            {
                return m_pOptions;
            }
            set
            {
                if (value != m_pOptions)
                {
                    // The value must not be null, since the setter attaches to its PropertyChanged
                    // event right after storing it.
                    m_pOptions = value;
                    // Option changes are re-raised by _handleOptions_PropertyChanged under the
                    // option's own property name, so listeners on this table see them as well.
                    m_pOptions.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_handleOptions_PropertyChanged);
                    m_pOptions.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_handleOptions_PropertyChanged);
                    FirePropertyChanged("Options");
                }
            }
        }

        public bool HasOptions
        {
            get
            {
                return (m_pOptions != null);
            }
        }

        public string UpdateModeBinDirectory
        {
            get
            {
                return m_sUpdateModeBinDirectory;
            }
            set
            {
                m_sUpdateModeBinDirectory = value;
            }
        }

        protected bool UseDummyPrimaryKeys
        {
            get
            {
                return m_bUseDummyPrimaryKeys;
            }
            set
            {
                m_bUseDummyPrimaryKeys = value;
            }
        }

        protected int NextDummyPrimaryKeyValue
        {
            get
            {
                // Post-increment: the first read returns 0 and the next returns 1. The first
                // generated key is therefore the prefix followed by 0.
                return m_nNextDummyKeyValue++;
            }
        }

        #endregion

        #region "Protected Properties"
        #endregion
        #endregion

        #region "Public Methods - empty vars for child overrides"
        /// <summary>
        /// Creates the data grid adapter for the TableAdapterManager to allow interaction with the data grid component.
        /// </summary>
        public virtual void initializeDataGridAdapter()
        {

        }

        public virtual void commitDataViewerChanges()
        {

        }

        /// <summary>
        /// Handles the internal events fired to all attached parties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eEventInfo"></param>
        public virtual void onAlert(object sender, MIROLIX_DataSet_EventArgs eEventInfo)
        { }

        /// <summary>
        /// Returns a count of the columns in the datasets that will be used during the sync process.  
        /// This method defaults to returning a count of all columns in the dataset, and can be overridden
        /// by a dataset class to return a count of only the columns that it is using.
        /// </summary>
        /// <returns></returns>
        public virtual int getUsedColumnsCount()
        {

            // The base counts every column. This is the same set that UsedColumns fills itself
            // with when it is empty.
            return Columns.Count;
        }

        public virtual void DataSetEventOccured(object sender, MIROLIX_DataSet_EventArgs eEventInfo)
        {
        }
        #endregion

        #region "Public Methods - full implementation"

        public virtual void refreshFieldList() { }

        public void applyDynamicDataFilter(MIROLIX_SyncProcessFilter pDynamicFilter)
        {
            if (pDynamicFilter == null)
            {
                return;
            }

            // Only non-static filters receive the value. Because DataFilters is renumbered 1..n on
            // every change, the dynamic filter's FilterId refers to a list position.
            foreach (MIROLIX_DataSetFilter pFilter in DataFilters)
            {
                if (pFilter.FilterType != eMIROLIX_DataSetFilterStaticDynamic.Static)
                {
                    if (pDynamicFilter.FilterId == pFilter.FilterId)
                    {
                        pFilter.FilterValue = pDynamicFilter.FilterValue;
                    }
                }
            }
        }

        public void clearDynamicFilters()
        {
            if (DataFilters == null)
            {
                return;
            }
            int nLast = DataFilters.Count;
            // Walks backwards because each Remove shortens the list. Each Remove also raises
            // ListChanged, which renumbers the remaining filters.
            for (int i = nLast - 1; i >= 0; i--)
            {
                MIROLIX_DataSetFilter pFilter = DataFilters[i];
                if ((pFilter != null) && pFilter.LiveFilter)
                {
                    DataFilters.Remove(pFilter);
                }
            }
        }

        public void applyDynamicDataFilter(DataColumn pFilterField, string sFilterValue, eMIROLIX_ComparisonOperator eOperator, bool bTempFilter)
        {
            if (pFilterField == null)
            {
                return;
            }

            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter();
            pFilter.FilterField = pFilterField;
            pFilter.FilterValue = sFilterValue;
            pFilter.ComparisonOperator = eOperator;
            // The -1 is temporary. Adding the filter to DataFilters below fires ItemAdded, which
            // renumbers every filter and gives this one its list position.
            pFilter.FilterId = -1;

            //Important for tracking specific filters that are not meant to be saved as a 
            //setting for the DataSet (user dynamic filter)
            pFilter.LiveFilter = bTempFilter;

            // Adding runs _handleFiltersChanged, which hooks the filter's PropertyChanged, aligns
            // FieldIndex with the column ordinal and renumbers the list.
            DataFilters.Add(pFilter);

        }

        //methods for key destination filters...
        public void applyDynamicDataFilter_ForDestination(MIROLIX_SyncProcessFilter pDynamicFilter)
        {
            if (pDynamicFilter == null)
            {
                return;
            }
            // DataFilters_ForDestination is not created here, so callers must have assigned it or
            // added a destination filter first. Ids in this list are not renumbered automatically.
            foreach (MIROLIX_DataSetFilter pFilter in DataFilters_ForDestination)
            {
                if (pFilter.FilterType != eMIROLIX_DataSetFilterStaticDynamic.Static)
                {
                    if (pDynamicFilter.FilterId == pFilter.FilterId)
                    {
                        pFilter.FilterValue = pDynamicFilter.FilterValue;
                    }
                }
            }
        }

        public void applyDynamicDataFilter_ForDestination(DataColumn pFilterField, string sFilterValue)
        {
            if (pFilterField == null)
            {
                return;
            }
            // The destination list is created on first use. Each filter added here carries only a
            // field and a value; MIROLIX_Merge and _getFilterString_ForDestination turn that into
            // a bracketed column name matched for equality against the quoted value.
            if (DataFilters_ForDestination == null)
            {
                DataFilters_ForDestination = new BindingList<MIROLIX_DataSetFilter>();
            }

            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter();
            pFilter.FilterField = pFilterField;
            pFilter.FilterValue = sFilterValue;
            DataFilters_ForDestination.Add(pFilter);

        }

        public void removeFieldByName(string sFieldName)
        {
            // Removing a name that is not present does nothing.
            if (Columns.Contains(sFieldName))
            {
                Columns.Remove(sFieldName);
            }
        }

        public void addField(string sColumnName)
        {
            if (Columns.Contains(sColumnName))
            {
                return;
            }

            // Columns.Add with only a name creates a string column. An existing name returns early
            // above, so duplicates are not added.
            this.Columns.Add(sColumnName);
        }

        public void clearFieldList()
        {
            Columns.Clear();
        }

        public bool getUseAdvancedOptions(BindingList<MIROLIX_SyncFieldMapping> pMappings)
        {
            bool bUseAdvancedOptions = false;
            // Returns true if any mapping uses an action other than Overwrite. An empty list gives
            // false, and once a mapping turns the result true, later mappings cannot turn it back.
            foreach (MIROLIX_SyncFieldMapping pMap in pMappings)
            {
                bUseAdvancedOptions = bUseAdvancedOptions || (pMap.DestFieldAction != eMIROLIX_DestinationFieldAction.Overwrite);
            }
            return bUseAdvancedOptions;
        }


        /// <summary>
        /// Returns the (possibly cached) record-count of the result from the last call to get data.
        /// </summary>
        /// <returns>
        /// Returns the (possibly cached) record-count of the result from the last call to get data.
        /// </returns>
        public virtual int getRecordCount()
        {
            return 0;
        }

        /// <summary>
        /// Refreshes the DataSet field-names and data from the original source (ie query select)
        /// </summary>
        /// <returns>
        /// Returns true if the refresh is successful
        /// </returns>
        public virtual bool refreshData()
        {
            return false;
        }

        /// <summary>
        /// Refreshes the listed columns only
        /// </summary>
        /// <param name="pLiveColumns">Columns Beign used live</param>
        /// <param name="bApplyFilters">Apply Filters or no</param>
        /// <param name="bIsSorted">Is the DataSet sorted or not</param>
        /// <returns>
        /// Returns true if the refresh is successful
        /// </returns>
        public virtual bool refreshData_ForOnlyAssignedColumns(List<DataColumn> pLiveColumns, bool bApplyFilters, bool bIsSorted)
        {
            return false;
        }

        public virtual void applyDataFilters()
        {
            if (this.DataFilters == null || this.DataFilters.Count <= 0)
            {
                return;
            }
            // Joins each non-null filter's expression with AND, or with OR when FilterType is OR.
            // For example, two filters under OR give "expr1 OR expr2".
            string sExpression = "";
            string sSeperator = " AND ";
            if (FilterType == eMIROLIX_DataSetFilterType.OR)
            {
                sSeperator = " OR ";
            }

            bool bfirst = true;
            foreach (MIROLIX_DataSetFilter pFilter in DataFilters)
            {
                if (pFilter != null)
                {
                    if (!bfirst)
                    {
                        sExpression += sSeperator;
                    }
                    sExpression += pFilter.getFilterExpression();
                    bfirst = false;
                }
            }

            if (sExpression != null && sExpression.Length > 0)
            {
                // The matching rows' values are copied into a scratch table with the same column
                // count. Rows is then cleared and refilled from that copy, so the kept rows come
                // back as newly added rows.
                DataRow[] pRows = this.Select(sExpression);
                DataTable pTable = new DataTable();
                foreach (DataColumn pCol in Columns)
                {
                    pTable.Columns.Add();
                }
                foreach (DataRow pRow in pRows)
                {
                    pTable.Rows.Add(pRow.ItemArray);
                }
                // Clearing happens only after the values are copied, because the selected rows are
                // removed from the table here.
                Rows.Clear();

                foreach (DataRow pRow in pTable.Rows)
                {
                    Rows.Add(pRow.ItemArray);
                }
            }
        }

        /// <summary>
        /// Is called PRIOR to merge at the destination DataSet.  Performs any post-select update to the DataSet.  This generally references sync override fields assigned by the user, and performs all necessary calculations such as date/increment etc.
        /// </summary>
        /// <returns>
        /// True if successful.
        /// </returns>
        public virtual bool refreshDataForPost()
        {
            return false;
        }

        /// <summary>
        /// Attaches any associated binary data-files to the merge set.  This must occur during the update mode.
        /// </summary>
        public virtual void refreshAssociatedBinaryData(string sDestination)
        {

        }

        /// <summary>
        /// In overwrite mode, deletes the existing records of the DataSet that match the data filters (all records if there are no filters).
        /// </summary>
        /// <returns>
        /// False if there was an error during the update mode initialization.
        /// </returns>
        public virtual bool beginUpdateMode(eMIROLIX_SyncUpdateType eUpdateModeType, eMIROLIX_DataSetFilterType eFilterType)
        {
            // Fires the start alert before any rows are touched, with 1 as the result.
            FireAlert(eMIROLIX_AlertType.DataUpdateModeStart, 1, ProcessId);

            bool bFiltersAvailable = ((DataFilters != null) && (DataFilters.Count > 0));
            // Writes the field directly, so unlike the SyncUpdateType setter this raises no
            // PropertyChanged.
            m_eSyncUpdateType = eUpdateModeType;
            // Only Overwrite deletes rows at this point. The other update types leave the table as
            // it is and return true.
            if (this.SyncUpdateType == eMIROLIX_SyncUpdateType.Overwrite)
            {
                // Select gives a copy of the current rows, so deleting an added row, which takes
                // it out of Rows, does not break the loop.
                foreach (DataRow pRow in this.Select())
                {
                    if (bFiltersAvailable)
                    {
                        //compare against one filter or more, and if the row is to be deleted, so via the if statement...
                        bool bFound = false;
                        bool bMissed = false;
                        bool bDeleteRow = true;

                        foreach (MIROLIX_DataSetFilter pFilter in this.DataFilters)
                        {
                            if (!pFilter.checkDataRow(pRow))
                            {
                                bMissed = true;
                            }
                            else
                            {
                                bFound = true;
                            }
                        }

                        // Uses the eFilterType argument, not this.FilterType. For example, a row
                        // that passes the first filter and fails the second is kept under AND (all
                        // must match) but deleted under OR. Any other filter type leaves
                        // bDeleteRow true, so the row is deleted.
                        if (eFilterType == eMIROLIX_DataSetFilterType.AND)
                        {
                            bDeleteRow = (bFound && !bMissed);
                        }
                        else if (eFilterType == eMIROLIX_DataSetFilterType.OR)
                        {
                            bDeleteRow = bFound;
                        }
                        if (bDeleteRow)
                        {
                            pRow.Delete();
                        }
                    }
                    else
                    {
                        // With no filters at all, every row is deleted.
                        pRow.Delete();
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// This method restores the behavior of the dataset after merge by restoring filters etc.
        /// </summary>
        /// <returns>
        /// False if there was an error during the update mode initialization.
        /// </returns>
        public virtual bool endUpdateMode()
        {
            return true;
        }

        /// <summary>
        /// Merges the given DataSet with the default DataSet using the mappings.  
        /// 
        /// NOTE: The MIROLIX-Pro merge is now done through a DataTable approach.  This will convert existing DataSets to 
        /// a DataTable prior to performing the merge/sync...
        /// </summary>
        /// <param name="dtSource">DataTable to merge</param>
        /// <param name="pMappings">FieldMappings used for the merge</param>
        /// <param name="nStartRow">Starting row</param>
        /// <param name="nLimit">Data-Limit of rows to merge (use -1 for no limit)</param>
        /// <param name="eSortType">Sort type to apply prior to merge</param>
        /// <param name="pSortCol">Sort column</param>
        /// <returns>
        /// True if successful.
        /// </returns>
        /// <remarks></remarks>
        public virtual bool MIROLIX_Merge(DataTable dtSource, BindingList<MIROLIX_SyncFieldMapping> pMappings, int nStartRow, int nLimit, eMIROLIX_SortBy eSortType, DataColumn pSortCol, bool bDataLoadedInMemory)
        {
            // A null source table or null mappings ends the merge at once with false.
            bool bRetVal = false;
            if ((dtSource == null) || (pMappings == null))
            {
                return bRetVal;
            }

            // The total is the full source row count, before the start row and limits are applied.
            // For example, with 200 rows and a limit of 50, the progress bar stops at 25.
            int nTimesToMerge = dtSource.Rows.Count;
            int nTimesMerged = 0;
            float fPercentCompleted = 0;

            try
            {
                // Sorting goes through the default view into a new table, so the caller's table
                // keeps its order. A sort type other than ascending or descending sorts by column
                // name alone.
                if ((eSortType != eMIROLIX_SortBy.sbNoSort) && (pSortCol != null))
                {
                    string sSortClause = pSortCol.ColumnName;
                    if (eSortType == eMIROLIX_SortBy.sbSortAscending)
                    {
                        sSortClause = sSortClause + " asc";
                    }
                    else if (eSortType == eMIROLIX_SortBy.sbSortDescending)
                    {
                        sSortClause = sSortClause + " desc";
                    }
                    DataView pSortedView = dtSource.DefaultView;
                    pSortedView.Sort = sSortClause;
                    dtSource = pSortedView.ToTable();
                }

                // DeleteExisting with a destination filter list deletes rows once and returns
                // without walking the source rows. For example, one filter on Region with value
                // East selects "[Region]='East'", and each match has its files removed and is
                // deleted.
                if ((SyncUpdateType == eMIROLIX_SyncUpdateType.DeleteExisting) && (DataFilters_ForDestination != null))
                {
                    int nFilters = DataFilters_ForDestination.Count;
                    string sExpression = "";
                    for (int i = 0; i < nFilters; i++)
                    {
                        if (i > 0)  //optional formatting for mult-filters.
                        {
                            sExpression = sExpression + @" AND ";
                        }
                        MIROLIX_DataSetFilter pFilter = DataFilters_ForDestination[i];
                        // The value is quoted, with its own quotes doubled, as in
                        // _getFilterString_ForDestination.
                        sExpression = sExpression + @"[" + pFilter.FilterField.ColumnName + @"]='" + (pFilter.FilterValue ?? "").Replace("'", "''") + "'";
                    }
                    if (nFilters > 0)
                    {
                        DataRow[] pRows = Select(sExpression);
                        int nLength = pRows.Length;
                        for (int i = 0; i < nLength; i++)
                        {
                            deleteBlobsForRows(pRows[i]);
                            pRows[i].Delete();
                        }
                    }
                    else
                    {
                        // An empty destination filter list deletes every row, without the file
                        // cleanup done above.
                        foreach (DataRow pRow in this.Select())
                        {
                            pRow.Delete();
                        }
                    }
                    // fPercentCompleted is still 0 here, so this report shows step 0 of 100.
                    MIROLIX_Progress_EventArgs pArgs = new MIROLIX_Progress_EventArgs();
                    pArgs.ProgressMessage = "Deleted all data.";
                    pArgs.CurrentStep = (int)fPercentCompleted;
                    pArgs.MaxProgress = 100;
                    this.MergeProgressNotifier.ProgressMade(this, pArgs);

                    return true;

                }
                //For primary keys!
                Object[] lKeys = new Object[this.PrimaryKey.Length];
                // lKeys is sized to PrimaryKey and reused for every row. The key-lookup modes need
                // PrimaryKey set, because Rows.Find throws without one, and that exception ends
                // the whole merge with false.
                int nSourceRow = 0;
                //Merge DataSource into this DataSet...
                //CAUTION::: USE SOURCE (THIS) COLUMN POSITION & SOURCE (SYNCFIELD) COLUMN POSITION.
                foreach (DataRow pSourceRow in dtSource.Rows)
                {
                    // Rows before nStartRow, counted from 0 after the sort, are passed over, and
                    // at most nLimit rows are merged (-1 means no limit).
                    if (nSourceRow++ < nStartRow)
                    {
                        continue;
                    }
                    // Checks run in order: start row, then the call's limit, then MaxRowsToSync.
                    // For example, nStartRow 10 with nLimit 5 merges source rows 10 to 14 of the
                    // sorted table.
                    if ((nLimit >= 0) && (nTimesMerged >= nLimit))
                    {
                        break;
                    }
                    if ((MaxRowsToSync >= 0) && (nTimesMerged >= MaxRowsToSync))
                    {
                        break;
                    }
                    // Cancelling reports through SyncProgressNotifier, not MergeProgressNotifier.
                    // The loop just breaks, so the method still returns true.
                    if (this.m_bPendingCancel)
                    {
                        this.SyncProgressNotifier.ProgressComplete(this, "Merge cancelled.");
                        break;
                    }
                    // One target slot per source row. With destination filters, the UpdateExisting
                    // branches replace the array with every destination row matching the filter
                    // string, and each of them is merged.
                    DataRow[] pRowsToMerge = new DataRow[1];
                    bool bAddNewRowMode = false;
                    bool bDeleteRowMode = false;

                    // Without UpdateAtDataSource, the update type decides whether an existing row
                    // is found, a new one is made, or a row is deleted. With it, every type
                    // appends a new row.
                    if (!UpdateAtDataSource)
                    {
                        if ((SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExistingAppendIfNotFound) || (SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExisting))
                        {
                            // Builds the key from the mappings whose destination is a primary key
                            // column. For example, with PrimaryKey (Id) and a mapping Code→Id, a
                            // source row whose Code is "A7" is looked up as Find("A7").
                            if ((DataFilters_ForDestination == null) || (DataFilters_ForDestination.Count <= 0))
                            {
                                //For primary keys!
                                for (int i = 0; i < PrimaryKey.Length; i++)
                                {
                                    foreach (MIROLIX_SyncFieldMapping pMap in pMappings)
                                    {
                                        if (pMap.DestField == Columns[PrimaryKey[i].Ordinal])
                                        {
                                            // The value is read by the source column's ordinal, so
                                            // the mapping's SourceField must belong to a table
                                            // with the same column order as dtSource. The sorted
                                            // copy made above keeps that order.
                                            lKeys[i] = pSourceRow.ItemArray[pMap.SourceField.Ordinal];

                                            if (UseDummyPrimaryKeys)
                                            {
                                                // A null or empty key is replaced by a generated
                                                // value. The value is written back into the source
                                                // row as well, so the caller's source data changes
                                                // too.
                                                if ((lKeys[i] == null) || (lKeys[i].ToString().Length <= 0))
                                                {
                                                    //Generate a dummy key value if the source primary key field is missing a value...
                                                    string sDummyKeyValue = STR_DUMMYKEYVALUE_PREFIX + NextDummyPrimaryKeyValue;
                                                    pSourceRow[pMap.SourceField.Ordinal] = sDummyKeyValue;
                                                    lKeys[i] = sDummyKeyValue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // If no row matches, UpdateExisting leaves the slot null:
                                // _mergeRowValues then returns early, and the alert reports 0.
                                pRowsToMerge[0] = this.Rows.Find(lKeys);
                                if (pRowsToMerge[0] == null)
                                {
                                    // Only the append-if-not-found mode turns a missed key into a
                                    // new row.
                                    if (SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExistingAppendIfNotFound)
                                    {
                                        pRowsToMerge[0] = this.NewRow();
                                        bAddNewRowMode = true;
                                    }
                                }
                            }
                            else
                            {
                                // With destination filters, every destination row matching them
                                // receives this source row's values. The same filter string is
                                // used for every source row, so each source row writes over the
                                // same set of rows, and no match leaves the array empty.
                                string sFilters = this._getFilterString_ForDestination();
                                pRowsToMerge = this.Select(sFilters);
                            }

                        }
                        else if (SyncUpdateType == eMIROLIX_SyncUpdateType.Append)
                        {
                            // Append and Overwrite both create a new row. For Overwrite, the old
                            // rows were already removed by beginUpdateMode.
                            pRowsToMerge[0] = this.NewRow();
                            bAddNewRowMode = true;
                        }
                        else if (SyncUpdateType == eMIROLIX_SyncUpdateType.Overwrite)
                        {
                            pRowsToMerge[0] = this.NewRow();
                            bAddNewRowMode = true;
                        }
                        else if (SyncUpdateType == eMIROLIX_SyncUpdateType.DeleteExisting)
                        {
                            //For primary keys!

                            for (int i = 0; i < PrimaryKey.Length; i++)
                            {
                                // This branch is reached only when DataFilters_ForDestination is
                                // null, because a non-null list returned from the method earlier.
                                foreach (MIROLIX_SyncFieldMapping pMap in pMappings)
                                {
                                    if (pMap.DestField == Columns[PrimaryKey[i].Ordinal])
                                    {
                                        lKeys[i] = pSourceRow.ItemArray[pMap.SourceField.Ordinal];
                                    }
                                }
                            }
                            // A found row is marked for deletion after the merge below. Merging
                            // first lets _mergeBinaryFields delete the file the row's image or
                            // signature field names.
                            pRowsToMerge[0] = this.Rows.Find(lKeys);
                            if (pRowsToMerge[0] != null)
                            {
                                bDeleteRowMode = true;
                            }
                        }
                    }
                    else
                    {
                        // Every update type appends a new row when the update happens at the data
                        // source.
                        pRowsToMerge = new DataRow[1];
                        //Overwrite, Append, 
                        if (SyncUpdateType == eMIROLIX_SyncUpdateType.Append)
                        {
                            pRowsToMerge[0] = this.NewRow();
                            bAddNewRowMode = true;
                        }
                        else if (SyncUpdateType == eMIROLIX_SyncUpdateType.Overwrite)
                        {
                            pRowsToMerge[0] = this.NewRow();
                            bAddNewRowMode = true;
                        }
                        else
                        {
                            //Assume record is moved only...
                            pRowsToMerge[0] = this.NewRow();
                            bAddNewRowMode = true;
                        }
                    }


                    // Each target row gets the same source values. nTimesMerged is passed down so
                    // that generated file names differ from row to row.
                    int nLength = pRowsToMerge.Length;
                    for (int i = 0; i < nLength; i++)
                    {
                        _mergeRowValues(pRowsToMerge[i], pSourceRow, pMappings, nTimesMerged);
                    }

                    // The new row is added only after its values are set, so key and constraint
                    // checks see complete values. A duplicate key throws at this point, which ends
                    // the merge with false while the rows merged so far stay in the table.
                    if (bAddNewRowMode)
                    {
                        DataRow pDynamicRow = pRowsToMerge[0];
                        Rows.Add(pDynamicRow);
                    }
                    else if (bDeleteRowMode)
                    {
                        DataRow pDynamicRow = pRowsToMerge[0];
                        // Delete marks an unchanged row as deleted, and removes outright a row
                        // that was added but never accepted.
                        pDynamicRow.Delete();
                    }

                    //Keep track of update vs. add-new-row
                    if (SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExisting)
                    {
                        // Result 0 means no destination row matched the source key or the
                        // destination filters, so nothing was updated.
                        if (!bAddNewRowMode && ((pRowsToMerge.Length == 0) || (pRowsToMerge[0] == null)))
                        {
                            FireAlert(eMIROLIX_AlertType.DataUpdate_Dest, 0, ProcessId);
                        }
                        else
                        {
                            FireAlert(eMIROLIX_AlertType.DataUpdate_Dest, 1, ProcessId);
                        }
                    }
                    else if (SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExistingAppendIfNotFound)
                    {
                        // In append-if-not-found mode, a row that was found counts as an update
                        // and a new one counts as an insert.
                        if (!bAddNewRowMode)
                        {
                            FireAlert(eMIROLIX_AlertType.DataUpdate_Dest, 1, ProcessId);
                        }
                        else
                        {
                            FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 1, ProcessId);
                        }
                    }
                    else if (SyncUpdateType == eMIROLIX_SyncUpdateType.DeleteExisting)
                    {
                        if (!bDeleteRowMode)
                        {
                            FireAlert(eMIROLIX_AlertType.DataDelete_Dest, 0, ProcessId);
                        }
                        else
                        {
                            FireAlert(eMIROLIX_AlertType.DataDelete_Dest, 1, ProcessId);
                        }
                    }
                    else
                    {
                        // Append and Overwrite always report one insert per source row.
                        FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 1, ProcessId);
                    }

                    nTimesMerged++;
                    // For example, 3 merged out of 12 source rows gives 25. The value is truncated
                    // to an int when reported.
                    fPercentCompleted = ((float)nTimesMerged / nTimesToMerge) * 100;
                    MIROLIX_Progress_EventArgs pArgs = new MIROLIX_Progress_EventArgs();
                    pArgs.ProgressMessage = "Merged: " + nTimesMerged.ToString() + " of " + nTimesToMerge + "";
                    pArgs.CurrentStep = (int)fPercentCompleted;
                    pArgs.MaxProgress = 100;
                    this.MergeProgressNotifier.ProgressMade(this, pArgs);
                }
                bRetVal = true;
            }
            catch (Exception pEx)
            {
                // Any exception ends the whole merge. Rows already merged remain in the table, and
                // the error is logged.
                bRetVal = false;
                String sMessage = "Error merging source and destination tables.";
                EventLogger.logException(pEx, sMessage);
            }

            return bRetVal;

        }

        private void _mergeRowValues(DataRow pDestinationRow, DataRow pSourceRow, BindingList<MIROLIX_SyncFieldMapping> pMappings, int nMergeCount)
        {
            // A null destination row is normal here: UpdateExisting passes one when no row
            // matched, and nothing is written.
            if ((pDestinationRow == null) || (pSourceRow == null) || (pMappings == null))
            {
                return;
            }
            try
            {
                foreach (MIROLIX_SyncFieldMapping pMap in pMappings)
                {
                    bool bBinaryField = false;
                    bool bBinaryCanTruncate = true;

                    // Both types default to Text, so a source column without extended properties
                    // is copied as plain data.
                    eMIROLIX_ColExtendedProps_TPDataTypes eType = eMIROLIX_ColExtendedProps_TPDataTypes.Text;
                    eMIROLIX_ColExtendedProps_ODBCDataTypes eODBCType = eMIROLIX_ColExtendedProps_ODBCDataTypes.Text;

                    if (pMap.SourceField.ExtendedProperties.Count > 0)
                    {
                        if (pMap.SourceField.ExtendedProperties.Contains(COL_EXTENDEDPROP_DATATYPE))
                        {
                            eType = (eMIROLIX_ColExtendedProps_TPDataTypes)pMap.SourceField.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE];
                        }

                        if (pMap.SourceField.ExtendedProperties.Contains(COL_EXTENDEDPROP_ODBCDATATYPE))
                        {
                            eODBCType = (eMIROLIX_ColExtendedProps_ODBCDataTypes)pMap.SourceField.ExtendedProperties[COL_EXTENDEDPROP_ODBCDATATYPE];
                            // Copies the ODBC type onto the destination column if it has none.
                            // _mergeBinaryFields_NonEncoded later checks the destination column
                            // for Binary to decide whether to return Base64.
                            if (!pMap.DestField.ExtendedProperties.Contains(COL_EXTENDEDPROP_ODBCDATATYPE))
                            {
                                pMap.DestField.ExtendedProperties.Add(COL_EXTENDEDPROP_ODBCDATATYPE, eODBCType);
                            }

                            // Source columns of ODBC Binary type carry raw bytes, which go through
                            // _mergeBinaryFields_NonEncoded instead of the file-writing path.
                            if (eODBCType == eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary)
                            {
                                bBinaryCanTruncate = false;
                            }
                        }
                    }

                    // Images, signatures and ODBC Binary columns take the binary path below. Every
                    // other field is copied through getDestinationValue.
                    if (eType == eMIROLIX_ColExtendedProps_TPDataTypes.Image
                        || eType == eMIROLIX_ColExtendedProps_TPDataTypes.Signature
                        || eODBCType == eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary)
                    {
                        bBinaryField = true;

                    }

                    if (!bBinaryField)
                    {
                        // A mapping whose source ordinal falls outside this source row is skipped,
                        // leaving the destination value as it was.
                        if ((pMap.SourceField.Ordinal >= 0) && (pMap.SourceField.Ordinal < pSourceRow.ItemArray.Length))
                        {
                            object pObjNewValue = this.getDestinationValue(pDestinationRow[pMap.DestField.ColumnName], pSourceRow.ItemArray[pMap.SourceField.Ordinal], pMap);

                            // An empty string result is stored as DBNull. This also covers the
                            // empty string that getDestinationValue returns on errors or unknown
                            // actions.
                            if ((pObjNewValue != null) && (pObjNewValue is string) && ((pObjNewValue as string).Equals(string.Empty)))
                            {
                                pObjNewValue = DBNull.Value;
                            }

                            pDestinationRow[pMap.DestField.ColumnName] = pObjNewValue;
                        }
                    }
                    else
                    {
                        // The destination's current file name is passed on. The update modes reuse
                        // it as the file to overwrite, and DeleteExisting deletes that file.
                        string sCurrentValue = "";
                        //During update-mode this needs to already have a field for merge and this is where the old value 
                        //can get deleted from existing data...
                        if ((pDestinationRow[pMap.DestField.ColumnName]) is String)
                        {
                            sCurrentValue = pDestinationRow[pMap.DestField.ColumnName] as String;
                        }
                        // Image and signature values arrive as Base64 strings and become file
                        // names or bytes. ODBC Binary values arrive as byte arrays and become
                        // Base64 text. For example, the bytes 1, 2, 3 become "AQID".
                        if (bBinaryCanTruncate)
                            pDestinationRow[pMap.DestField.ColumnName] = _mergeBinaryFields(pMap.DestField, pSourceRow.ItemArray[pMap.SourceField.Ordinal] as String, eType, nMergeCount, sCurrentValue);
                        else pDestinationRow[pMap.DestField.ColumnName] = _mergeBinaryFields_NonEncoded(pMap.DestField, pSourceRow.ItemArray[pMap.SourceField.Ordinal] as byte[], eType);
                    }
                }
            }
            catch (Exception pEx)
            {
                // An exception stops the remaining mappings for this row only. MIROLIX_Merge
                // carries on with the next source row.
                EventLogger.logException(pEx);
            }
        }


        /// <summary>
        /// Set the destination columns extended properties from the source.
        /// </summary>
        /// <param name="pMappings"></param>
        public void setDestinationColumnPropsFromSource(BindingList<MIROLIX_SyncFieldMapping> pMappings)
        {
            try
            {

                // Copies only the datatype property from each source column to its destination
                // column, replacing any existing value. The ODBC type is copied separately in
                // _mergeRowValues.
                foreach (MIROLIX_SyncFieldMapping pMap in pMappings)
                {
                    if ((pMap.SourceField.ExtendedProperties.Count > 0) &&
                        (pMap.SourceField.ExtendedProperties.Contains(COL_EXTENDEDPROP_DATATYPE)))
                    {
                        if (pMap.DestField.ExtendedProperties.Contains(COL_EXTENDEDPROP_DATATYPE))
                        {
                            pMap.DestField.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE] = pMap.SourceField.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE];
                        }
                        else
                        {
                            pMap.DestField.ExtendedProperties.Add(COL_EXTENDEDPROP_DATATYPE, pMap.SourceField.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE]);
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
            }
        }

        protected void deleteBlobsForRows(DataRow pRowToDelete)
        {
            if (pRowToDelete == null)
            {
                return;
            }
            try
            {
                // Only Image and Signature columns name files. Their cell value is joined to the
                // binary folder to give the file to delete.
                int nColCount = Columns.Count;
                for (int i = 0; i < nColCount; i++)
                {
                    DataColumn pCol = Columns[i];
                    if (pCol.ExtendedProperties.Count > 0)
                    {
                        if (pCol.ExtendedProperties.Contains(COL_EXTENDEDPROP_DATATYPE))
                        {
                            if (((eMIROLIX_ColExtendedProps_TPDataTypes)
                                (pCol.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE])
                                == eMIROLIX_ColExtendedProps_TPDataTypes.Image)
                                || ((eMIROLIX_ColExtendedProps_TPDataTypes)
                                (pCol.ExtendedProperties[COL_EXTENDEDPROP_DATATYPE])
                                == eMIROLIX_ColExtendedProps_TPDataTypes.Signature))
                            {
                                // The folder is made to end in a separator before joining. A
                                // DBNull cell gives the folder path itself, which File.Exists
                                // reports as false.
                                String sBinaryFolder = MIROLIX_GenHelper.MakeDirEndInSlash(Options.BinaryDataFolder);
                                String sPathMediaFile = sBinaryFolder + pRowToDelete.ItemArray[i];
                                // A file is deleted only if its full path resolves inside the
                                // binary folder and it exists.
                                if (_isPathInBinaryFolder(sBinaryFolder, sPathMediaFile) && File.Exists(sPathMediaFile))
                                {
                                    File.Delete(sPathMediaFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
            }
        }

        protected object getDestinationValue(object pDestination, object pSource, MIROLIX_SyncFieldMapping pMap)
        {
            object pValue = null;
            try
            {
                // A null source throws here and reaches the catch below, which yields an empty
                // string, later stored as DBNull.
                if (pSource.Equals(MIROLIX_DataSet.STR_RETAIN_DESTVALUE))
                {
                    return pDestination;
                }
                switch (pMap.DestFieldAction)
                {
                    case eMIROLIX_DestinationFieldAction.Overwrite:
                        pValue = pSource;
                        // Strings longer than the column's MaxLength are cut. For example,
                        // MaxLength 5 turns "Example" into "Examp". The default MaxLength of -1
                        // means no cut.
                        if (pValue is String && ((pValue as string).Length > pMap.DestField.MaxLength) && pMap.DestField.MaxLength > 0)
                        {
                            pValue = (pValue as string).Substring(0, pMap.DestField.MaxLength);

                        }
                        break;
                    case eMIROLIX_DestinationFieldAction.Sum:
                        {
                            int nDestination = 0, nSource = 0;
                            try
                            {
                                // A value that cannot convert, such as DBNull, counts as 0. For
                                // example, a destination of 10 and a source of "3" gives 13, and a
                                // non-numeric source such as "abc" is logged and treated as 0.
                                nDestination = Convert.ToInt32(pDestination);
                            }
                            catch (Exception)
                            {
                                nDestination = 0;
                            }
                            try
                            {
                                nSource = Convert.ToInt32(pSource);
                            }
                            catch (Exception pEx)
                            {
                                nSource = 0;
                                string sExMsg = "Error converting value to number";
                                EventLogger.logException(pEx, sExMsg);
                            }
                            int nSum = nDestination + nSource;
                            pValue = nSum;
                            break;
                        }
                    case eMIROLIX_DestinationFieldAction.Subtract:
                        {
                            int nDestination = 0, nSource = 0;
                            try
                            {
                                nDestination = Convert.ToInt32(pDestination);
                            }
                            catch (Exception)
                            {
                                nDestination = 0;
                            }
                            try
                            {
                                nSource = Convert.ToInt32(pSource);
                            }
                            catch (Exception pEx)
                            {
                                nSource = 0;
                                string sExMsg = "Error converting value to number";
                                EventLogger.logException(pEx, sExMsg);
                            }
                            // For example, a destination of 10 and a source of 4 gives 6.
                            // Conversion failures count as 0, as for Sum.
                            int nDifference = nDestination - nSource;
                            pValue = nDifference;
                            break;
                        }
                    case eMIROLIX_DestinationFieldAction.DoNothing:
                        // The destination keeps its current value.
                        pValue = pDestination;
                        break;
                    default:
                        // Unknown actions produce an empty string, which _mergeRowValues stores as
                        // DBNull.
                        pValue = "";	//if none selected
                        break;
                }
            }
            catch (Exception pEx)
            {
                pValue = "";
                string sMessage = "Error merging source and destination mappings.";
                EventLogger.logException(pEx, sMessage);
            }
            return pValue;
        }

        protected string _getFilterString_ForDestination()
        {
            string sExpression = "";
            try
            {
                // A null list gives an empty expression. Any exception, such as a filter without a
                // field, is logged and also gives an empty expression.
                if (this.DataFilters_ForDestination == null)
                {
                    return "";
                }
                // Filters are joined with AND, and each compares for equality. For example, two
                // filters give "[Region]='East' AND [Type]='A'".
                int nFilters = DataFilters_ForDestination.Count;
                for (int i = 0; i < nFilters; i++)
                {
                    if (i > 0)  //optional formatting for mult-filters.
                    {
                        sExpression = sExpression + @" AND ";
                    }
                    MIROLIX_DataSetFilter pFilter = DataFilters_ForDestination[i];
                    // Quotes in the value are doubled, so O'Brien stays one literal.
                    sExpression = sExpression + @"[" + pFilter.FilterField.ColumnName + @"]='" + (pFilter.FilterValue ?? "").Replace("'", "''") + "'";
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                sExpression = "";
            }
            return sExpression;
        }

        protected string _mergeBinaryFields_NonEncoded(DataColumn pDestCol, byte[] baBinaryValue, eMIROLIX_ColExtendedProps_TPDataTypes eExtendedProps)
        {
            // A missing column or empty bytes give an empty string, which becomes DBNull in
            // _mergeRowValues.
            if (pDestCol == null)
            {
                return "";
            }
            if (baBinaryValue == null || baBinaryValue.Length <= 0)
            {
                return "";
            }
            bool bEncodeBinaryData = false;
            try
            {
                eMIROLIX_ColExtendedProps_ODBCDataTypes eODBCExtendedProps = eMIROLIX_ColExtendedProps_ODBCDataTypes.Text;
                // Base64 is produced only when the destination column is ODBC Binary.
                // _mergeRowValues copies that property from the source column when the destination
                // lacks it. Any other destination yields an empty string.
                if (pDestCol.ExtendedProperties != null && pDestCol.ExtendedProperties.Count > 0
                    && pDestCol.ExtendedProperties.Contains(COL_EXTENDEDPROP_ODBCDATATYPE))
                {
                    eODBCExtendedProps = (eMIROLIX_ColExtendedProps_ODBCDataTypes)(pDestCol.ExtendedProperties[COL_EXTENDEDPROP_ODBCDATATYPE]);
                    bEncodeBinaryData = (eODBCExtendedProps == eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary);
                }

                if (bEncodeBinaryData)
                {
                    return Convert.ToBase64String(baBinaryValue);
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                return "";
            }
            return "";
        }


        protected object _mergeBinaryFields(DataColumn pDestCol, String sEncodedBinary, eMIROLIX_ColExtendedProps_TPDataTypes eExtendedProps, int nRecCountForMerge, string sDestinationCurrentValue)
        {
            if (pDestCol == null)
            {
                return null;
            }
            // Outside DeleteExisting, empty input produces null. DeleteExisting needs no input
            // value, because it only removes the existing file.
            if (SyncUpdateType != eMIROLIX_SyncUpdateType.DeleteExisting)
            {
                if (sEncodedBinary == null || sEncodedBinary.Length <= 0)
                {
                    return null;
                }
            }
            // Options is required, since it supplies the binary folder.
            if (Options == null)
            {
                return null;
            }

            String sMediaFileName = "";			//Path and name of file as stored in DataSource (eg. image001)
            String sMediaFilePathAndName = "";	//Path and name of file as stored at the destination (eg. PATHONDISK + image001)
            // The folder is joined to file names by plain concatenation, so it needs a trailing
            // separator for files to land inside it.
            String sBinaryDataFolder = Options.BinaryDataFolder;
            bool bEncodeBinaryData = false;
            eMIROLIX_ColExtendedProps_ODBCDataTypes eODBCExtendedProps = eMIROLIX_ColExtendedProps_ODBCDataTypes.Text;
            if (pDestCol.ExtendedProperties != null && pDestCol.ExtendedProperties.Count > 0
                && pDestCol.ExtendedProperties.Contains(COL_EXTENDEDPROP_ODBCDATATYPE))
            {
                eODBCExtendedProps = (eMIROLIX_ColExtendedProps_ODBCDataTypes)(pDestCol.ExtendedProperties[COL_EXTENDEDPROP_ODBCDATATYPE]);
                bEncodeBinaryData = (eODBCExtendedProps == eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary);
            }

            try
            {
                // The folder is created on demand before any file is written.
                if (!Directory.Exists(Options.BinaryDataFolder))
                {
                    Directory.CreateDirectory(Options.BinaryDataFolder);
                }

                Byte[] baBinaryValue = null;
                if (SyncUpdateType != eMIROLIX_SyncUpdateType.DeleteExisting)
                {
                    // A value that does not decode gives null, and nothing is written.
                    baBinaryValue = MIROLIX_GenHelper.DecodeBase64(sEncodedBinary);
                    if (baBinaryValue == null) return null;
                }

                // A destination that is not ODBC Binary stores a file and keeps its name in the
                // cell. A Binary destination stores the decoded bytes.
                if (!bEncodeBinaryData)
                {
                    //File Reference Field!
                    if (eExtendedProps == eMIROLIX_ColExtendedProps_TPDataTypes.Signature)
                    {
                        // The name joins the table Name, a tag, the current ticks, the merge count
                        // and the column ordinal with no separators. For example, Name "Jobs",
                        // merge count 3 and ordinal 2 give "Jobs_SIG_" + ticks + "32.bmp".
                        sMediaFileName = Name + "_SIG_" + System.DateTime.Now.Ticks + nRecCountForMerge + pDestCol.Ordinal + ".bmp";
                    }
                    else if (eExtendedProps == eMIROLIX_ColExtendedProps_TPDataTypes.Image)
                    {
                        sMediaFileName = Name + "_IMG_" + System.DateTime.Now.Ticks + nRecCountForMerge + pDestCol.Ordinal + ".jpg";
                    }

                    //hack for update mode.
                    if ((SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExisting) || (SyncUpdateType == eMIROLIX_SyncUpdateType.UpdateExistingAppendIfNotFound))
                    {
                        // In the update modes, an existing file name inside the folder is reused,
                        // so the file is overwritten in place instead of a second file being
                        // created.
                        if ((sDestinationCurrentValue != null) && (sDestinationCurrentValue.Length > 0)
                            && _isPathInBinaryFolder(sBinaryDataFolder, sBinaryDataFolder + sDestinationCurrentValue))
                        {
                            sMediaFileName = sDestinationCurrentValue;
                        }
                    }


                    // In DeleteExisting, the generated name built above is still what this method
                    // returns.
                    sMediaFilePathAndName = sBinaryDataFolder + sMediaFileName;


                    //delete old files when in delete mode...
                    if (SyncUpdateType == eMIROLIX_SyncUpdateType.DeleteExisting)
                    {
                        // Delete mode removes the file the row currently names, but only if that
                        // path resolves inside the folder and the file exists.
                        if (_isPathInBinaryFolder(sBinaryDataFolder, sBinaryDataFolder + sDestinationCurrentValue)
                            && File.Exists(sBinaryDataFolder + sDestinationCurrentValue))
                        {
                            File.Delete(sBinaryDataFolder + sDestinationCurrentValue);
                        }
                    }
                    else
                    {
                        FileStream pFileStream = null;
                        BinaryWriter pBinaryStream = null;
                        // FileMode.Create replaces an existing file of the same name.
                        pFileStream = new FileStream(sMediaFilePathAndName, FileMode.Create, FileAccess.ReadWrite);
                        pBinaryStream = new BinaryWriter(pFileStream);
                        pBinaryStream.Write(baBinaryValue);
                        pBinaryStream.Close();
                    }

                    return sMediaFileName;
                }
                else
                {
                    // In DeleteExisting this is null, because nothing was decoded.
                    return baBinaryValue;
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                return null;
            }
        }

        private static bool _isPathInBinaryFolder(string sFolder, string sPath)
        {
            try
            {
                // Appending "_" and taking the directory name yields the folder itself when it
                // ends in a separator, and its parent when it does not. For example, "C:\bin\"
                // gives "C:\bin", while "C:\bin" gives "C:\".
                string sBase = Path.GetDirectoryName(Path.GetFullPath((sFolder ?? "") + "_"));
                string sFull = Path.GetFullPath(sPath);
                if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    sBase += Path.DirectorySeparatorChar;
                }
                // The base always ends in a separator, so "C:\bin2\x" does not count as inside
                // "C:\bin". GetFullPath resolves ".." segments first, so a name that climbs out of
                // the folder fails. The comparison ignores case.
                return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that cannot be resolved count as outside the folder.
                return false;
            }
        }

        protected bool _isDummyKeyValue(string sValue)
        {
            bool bIsDummy = false;

            try
            {
                if (sValue != null)
                {
                    // Recognises keys generated in MIROLIX_Merge by their prefix. A null value is
                    // never a dummy key.
                    bIsDummy = sValue.StartsWith(MIROLIX_DataSet.STR_DUMMYKEYVALUE_PREFIX);
                }
            }
            catch
            {
                bIsDummy = false;
            }
            return bIsDummy;
        }

        public void addRowToDataErrorsTable(DataRow pErrorRow, string sMessage)
        {
            try
            {
                try
                {
                    // The errors table joins ErrorsDataSet on first use. An exception while adding
                    // it is ignored, and the row is still recorded.
                    if (!ErrorsDataSet.Tables.Contains(DataErrorsTable.TableName))
                    {
                        ErrorsDataSet.Tables.Add(DataErrorsTable);
                    }
                }
                catch
                {
                }
                DataRow pRow = DataErrorsTable.NewRow();
                // Copies only this table's columns. The extra Exception column of the errors table
                // is filled separately below.
                int nLength = Columns.Count;
                for (int i = 0; i < nLength; i++)
                {
                    // A deleted row's current values cannot be read, so its original version is
                    // used instead.
                    if (pErrorRow.RowState == System.Data.DataRowState.Deleted)
                    {
                        pRow[i] = (pErrorRow[i, DataRowVersion.Original] as string);
                    }
                    else
                    {
                        pRow[i] = pErrorRow.ItemArray[i];
                    }
                }
                pRow["Exception"] = sMessage;
                DataErrorsTable.Rows.Add(pRow);
                // SetAdded works only on an unchanged row, hence AcceptChanges first. The row ends
                // in the Added state, so consumers that look for added rows see it.
                pRow.AcceptChanges();
                pRow.SetAdded();
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
            }
        }

        public void addRowToDataErrorsTable(DataRow pErrorRow, System.Exception eErrorFromInsert)
        {
            try
            {
                // The exception is logged here and its message becomes the row's Exception text.
                EventLogger.logException(eErrorFromInsert);
                addRowToDataErrorsTable(pErrorRow, eErrorFromInsert.Message);
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
            }
        }

        /// <summary>
        /// Writes the DataSet changes back to the DataSource (generally or original RawDataSet should suffice), and returns true if successful.  
        /// </summary>
        /// <returns>
        /// Returns true if the commit is successful.
        /// </returns>
        public virtual bool commitChangesToDataSource()
        {
            return false;
        }

        /// <summary>
        /// Clears the current live-rows of the DataSet, but NOT any cached rows that still remain in the DataSet
        /// </summary>
        /// <returns>
        /// Returns true if the rows were cleared successfully.
        /// </returns>
        public virtual bool clearLiveRows()
        {
            try
            {
                // Delete removes added rows from Rows at once and only marks the others, so the
                // loop runs from the end to keep the indexes valid.
                bool bFiltersAvailable = ((DataFilters != null) && (DataFilters.Count > 0));
                int nSize = this.Rows.Count;
                for (int i = nSize - 1; i >= 0; i--)
                {
                    DataRow pRow = Rows[i];
                    if (pRow != null)
                    {
                        if (bFiltersAvailable)
                        {
                            //compare against one filter or more, and if the row is to be deleted, so via the if statement...
                            bool bFound = false;
                            bool bMissed = false;
                            bool bDeleteRow = true;

                            foreach (MIROLIX_DataSetFilter pFilter in this.DataFilters)
                            {
                                if (!pFilter.checkDataRow(pRow))
                                {
                                    bMissed = true;
                                }
                                else
                                {
                                    bFound = true;
                                }
                            }

                            // Uses this.FilterType, whereas beginUpdateMode takes the filter type
                            // as an argument. For example, under AND only rows passing every
                            // filter are deleted, and under OR rows passing any filter are
                            // deleted.
                            if (FilterType == eMIROLIX_DataSetFilterType.AND)
                            {
                                bDeleteRow = (bFound && !bMissed);
                            }
                            else if (FilterType == eMIROLIX_DataSetFilterType.OR)
                            {
                                bDeleteRow = bFound;
                            }
                            if (bDeleteRow)
                            {
                                pRow.Delete();
                            }
                        }
                        else
                        {
                            pRow.Delete();
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                return false;
            }
            return true;
        }

        public void handleCancelRefresh(object sender, EventArgs e)
        {
            // Matches the EventHandler signature, so it can be attached directly to a cancel
            // event. The flag only takes effect at the next source row in MIROLIX_Merge.
            m_bPendingCancel = true;
        }

        public DataColumn getColumnByDataColumnName(DataColumn pCol)
        {
            if (pCol == null)
            {
                return null;
            }
            // Maps a column from another table to this table's column of the same name, using a
            // case-sensitive comparison. For example, a source column "Qty" returns this table's
            // "Qty", or null if there is none.
            int nColumns = Columns.Count;
            for (int i = 0; i < nColumns; i++)
            {
                if (Columns[i].ColumnName == pCol.ColumnName)
                {
                    return Columns[i];
                }
            }
            return null;
        }
        public virtual DataColumn getColumnByDataColumnName(string sName)
        {
            if (sName == null)
            {
                return null;
            }
            int nColumns = Columns.Count;
            for (int i = 0; i < nColumns; i++)
            {
                if (Columns[i].ColumnName == sName)
                {
                    return Columns[i];
                }
            }
            return null;
        }
        #endregion

        #region "Private Methods"
        private void _handlePropChangedForRawDataObject(Object sender, PropertyChangedEventArgs e)
        {
            // Reached through the constructor's self-subscription. Only the RawDataSet change,
            // with AutoRefreshFieldList on, rebuilds the field list.
            if (e.PropertyName == "RawDataSet")
            {
                if (this.AutoRefreshFieldList)
                {
                    refreshFieldList();
                }
            }
        }

        /// <summary>
        /// Re-raises option changes under the same property name. This also sets m_bDataChanged
        /// through FirePropertyChanged.
        /// </summary>
        private void _handleOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Bubble-up!
            FirePropertyChanged(e.PropertyName);
        }

        public virtual void toXml(XmlWriter pXmlDest, string sXmlElement)
        {
            // <dataSet index="0">
            pXmlDest.WriteStartElement(sXmlElement);
            // Reading DataSource creates a placeholder source when none is set, so the attribute
            // is always written. For example, an element named dataSet gives <dataSet
            // dsnindex="0"><keyfields primarykey="Key"/></dataSet>.
            pXmlDest.WriteAttributeString(XML_ATTRIB_DSNINDEX, DataSource.DsnIndex.ToString());

            // <keyfields primarykey="Key">
            keyFieldsToXml(pXmlDest);
            pXmlDest.WriteEndElement();
        }

        public void keyFieldsToXml(XmlWriter pXmlDest)
        {
            // Without a user primary key, no keyfields element is written.
            if (User_Primary_Key == null)
            {
                return;
            }
            pXmlDest.WriteStartElement(XML_ELE_KEYFIELDS);
            pXmlDest.WriteAttributeString(XML_ATTRIB_PRIMARYKEY, User_Primary_Key.ColumnName);
            pXmlDest.WriteEndElement();
        }

        public virtual void fromXml(XmlNode xmlDataSet)
        {
            XmlNodeList pChildNodes = xmlDataSet.ChildNodes;
            string sPrimaryKey;

            // Each keyfields child sets the key, so if several are present, the last one wins.
            foreach (XmlNode pChildNode in pChildNodes)
            {
                if (pChildNode.Name.Equals(XML_ELE_KEYFIELDS))
                {
                    sPrimaryKey = MIROLIX_XmlHelper.AttributeAsString(pChildNode, MIROLIX_DataSet.XML_ATTRIB_PRIMARYKEY, "");
                    // The lookup is by name, so the columns must already exist. A name that is
                    // missing or empty makes Columns return null, which clears User_Primary_Key.
                    this.User_Primary_Key = this.Columns[sPrimaryKey];
                }
            }
        }


        public void keyFieldsFromXml(XmlNode xmlKeys)
        {
            // Nodes with any other name are ignored. The lookup clears the key when the named
            // column does not exist.
            if (xmlKeys.Name.Equals(XML_ELE_KEYFIELDS))
            {
                string sPrimaryKey = MIROLIX_XmlHelper.AttributeAsString(xmlKeys, MIROLIX_DataSet.XML_ATTRIB_PRIMARYKEY, "");
                this.User_Primary_Key = this.Columns[sPrimaryKey];
            }
        }

        #endregion

        #endregion
    }
    #endregion
}
