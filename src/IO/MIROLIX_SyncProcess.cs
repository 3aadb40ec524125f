/*
 * Holds one synchronization process: a source and a destination dataset, an ordered list of field
 * mappings that pair source columns with destination columns, destination update fields, alerts
 * and an event logger. Assigning a dataset hooks its property, data-source and alert events into
 * the process. A "Columns" change rebuilds the default mappings, and every change is raised again
 * so that bound editors refresh and DataChanged becomes true. The other methods edit, reorder and
 * query the mappings. They also turn process filters, which refer to mapping rows, into filters on
 * either dataset, and write or read the alerts as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml;

using MIROLIX.Data;
using MIROLIX.Helpers;
using System.Windows.Forms;

namespace MIROLIX.IO
{
  /// <summary>
  /// Raises PropertyChanged for its editable state and passes on the changes its datasets raise, so
  /// one binding to the process follows both.
  /// </summary>
  public class MIROLIX_SyncProcess : INotifyPropertyChanged
  {
    #region XML Elements and Attributes

    /// <summary>
    /// Element and attribute names for the process's XML form; readers and writers must use these
    /// exact strings.
    /// </summary>
    public const string XML_ELE_PROC = "process";

    public const string XML_ELE_DATASETS = "datasets";

    public const string XML_ELE_FIELDMAPPINGS = "fieldmappings";

    public const string XML_ELE_MAPSOURCE = "source";

    public const string XML_ELE_MAPDEST = "destination";

    public const string XML_ELE_DS_SOURCE = "dataset_source";

    public const string XML_ELE_DS_DEST = "dataset_dest";

    public const string XML_ATTRIB_COLNAME = "columnname";

    public const string XML_ATTRIB_COLUMNORDINAL = "columnordinal";

    public const string XML_ATTRIB_DESTFIELDACTION = "destfieldaction";

    public const string XML_ATTRIB_SHOWADVANCEDMAP = "showadvancedmappings";

    public const string XML_ELE_UPDATEFIELDS = "updatefields";

    public const string XML_ELE_UPDATEFIELD = "updatefield";
    #endregion

    #region Data Members
    private string m_sName = "";
    /// <summary>
    /// Stays -1 until a real id is assigned; both dynamic filter methods keep only filters whose
    /// ProcessId equals this value.
    /// </summary>
    private int m_nProcessID = -1;

    private bool m_bActive = false;
    private string m_sSyncProcessComment = "";
    private bool m_bAlertsEnabled = true;
    private object m_pLastSyncStatusLock = new Object();
    protected string m_sLastSyncStatus = "Never synchronized";
    /// <summary>
    /// Both dataset fields should be set through their properties, which wire events, the logger
    /// and the shared alert list; assigning the fields directly skips all of that.
    /// </summary>
    protected MIROLIX.Data.MIROLIX_DataSet m_pDataSet_Source = null;
    protected MIROLIX.Data.MIROLIX_DataSet m_pDataSet_Dest = null;
    /// <summary>
    /// Created lazily by FieldMappings; list position is the mapping row number that filters and
    /// the move methods work with.
    /// </summary>
    private BindingList<MIROLIX_SyncFieldMapping> m_aFieldMappings = null;
    private BindingList<MIROLIX_DataSetUpdateField> m_aDestUpdateFields = null;
    private MIROLIX_EventLogger m_pEventLogger = null;
    private MIROLIX.Data.MIROLIX_Alert_Mgr m_pAlertMgr = null;
    private bool m_bShowAdvancedMappings = false;
    private bool m_bIsLiveProcess = false;
    /// <summary>
    /// FromPDA is the direction until a caller sets another.
    /// </summary>
    private eMIROLIX_LiveSyncProcessDirection m_eLiveSyncProcessDirection = eMIROLIX_LiveSyncProcessDirection.FromPDA;

    //!This has no XML since it is only used for editing.
    private bool m_bDataChanged = false;
    //!This has no XML since it is only used for editing.
    private bool m_bSyncStatusChanged = false;


    #endregion


    #region Interface Implementation
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Methods

    public MIROLIX_SyncProcess ( ) : base ( )
      {
      }
    
    public void FirePropertyChanged ( String sPropertyName )
      {
        try
          {
            // Any notification marks the process as changed, even with no listeners or a failing
            // one. Handler exceptions are swallowed so a failing bound screen cannot stop a
            // property update.
            m_bDataChanged = true;
            if ( PropertyChanged != null )
              {
                PropertyChanged( this , new PropertyChangedEventArgs( sPropertyName ) );
              }
          }
        catch ( Exception )
          {
          }
      }
    #endregion

    #region Properties

    /// <summary>
    /// Setting this never raises PropertyChanged; any FirePropertyChanged call sets it back to
    /// true.
    /// </summary>
    public bool DataChanged
      {
      get { return m_bDataChanged ; }
      set { m_bDataChanged = value ; }
      }

    public bool AlertsEnabled
    {
        get { return m_bAlertsEnabled; }
        set { m_bAlertsEnabled = value; }
    }

    /// <summary>
    /// Reads as true only when the stored flag is set and the destination dataset, if present, also
    /// offers advanced mappings. For example, a stored true with a destination that offers none
    /// reads as false. The setter stores the flag without raising PropertyChanged.
    /// </summary>
    public bool ShowAdvancedMappings
    {
        get
        {
            bool bRet = m_bShowAdvancedMappings;
            if (null != this.DataSet_Dest)
            {
                bRet = m_bShowAdvancedMappings && this.DataSet_Dest.AdvancedMappingsAvailable;
            }
            return bRet;
        }
        set
        {
            if (value != m_bShowAdvancedMappings)
            {
                m_bShowAdvancedMappings = value;
            }
        }
    }

    public String Name
      {
      get { return m_sName ; }
      set { if ( value != m_sName ) 
            {
            m_sName = value;
            FirePropertyChanged( "Name" );
            } 
          }
      }
    
    public int ProcessID
      {
      get { return m_nProcessID ; }
      set { if ( value != m_nProcessID ) 
            {
            m_nProcessID = value;
            FirePropertyChanged( "ProcessID" );
            } 
          }

      }

    /// <summary>
    /// Unlike Name and ProcessID, a changed comment raises no PropertyChanged and leaves
    /// DataChanged as it was.
    /// </summary>
    public string SyncProcessComment
      {
      get { return m_sSyncProcessComment ; }
      set { if ( value != m_sSyncProcessComment ) 
        {
        m_sSyncProcessComment = value;
        } 
      }
      }

    /// <summary>
    /// Pushes the flag to the current destination's LiveModeKeyFields. The DataSet_Dest setter
    /// repeats this only for true, so a destination assigned later while not live keeps whatever
    /// LiveModeKeyFields it already had.
    /// </summary>
    public bool IsLiveProcess
    {
        get { return m_bIsLiveProcess; }
        set 
        {
            m_bIsLiveProcess = value;
            if (null != DataSet_Dest)
            {
                DataSet_Dest.LiveModeKeyFields = value;
            }
            
        }
    }

    
    /// <summary>
    /// InActive and Active_YesNoString are also raised because their values depend on this flag,
    /// and bound views would otherwise show stale text.
    /// </summary>
    public bool Active
      {
      get { return m_bActive ; }
      set { if ( value != m_bActive ) 
        {
        m_bActive = value;
        FirePropertyChanged( "Active" );
        FirePropertyChanged( "InActive" );
        FirePropertyChanged( "Active_YesNoString" );
        } 
      }
      }
    
    public bool InActive
      {
      get { return ! m_bActive ; }
      }
    
    public eMIROLIX_LiveSyncProcessDirection LiveSyncProcessDirection
      {
      get { return m_eLiveSyncProcessDirection ; }
      set { m_eLiveSyncProcessDirection = value ; }
      }
    
    /// <summary>
    /// Created on first read. A logger assigned later is not pushed to datasets already set, which
    /// keep the one they were handed.
    /// </summary>
    public MIROLIX_EventLogger EventLogger
      {
      get
        {
        if ( m_pEventLogger == null )
          {
            m_pEventLogger = new MIROLIX_EventLogger();
          }
        return m_pEventLogger ; 
        }
      set { m_pEventLogger = value ; }
      }
    
    /// <summary>
    /// Created on first read with this process as its owner; the dataset setters hand its Alerts
    /// list to each dataset, so both share one list.
    /// </summary>
    public MIROLIX.Data.MIROLIX_Alert_Mgr AlertMgr
      {
      get
        {
        if ( m_pAlertMgr == null ) 
          {
          m_pAlertMgr = new MIROLIX.Data.MIROLIX_Alert_Mgr( this );
          }
        return m_pAlertMgr ; 
        }
      }

    /// <summary>
    /// Only a different object triggers rewiring. The old dataset loses just its alert handler, and
    /// the new one gets the process logger and the shared alert list. Each handler is removed
    /// before it is added, so a dataset assigned a second time is not subscribed twice. The new
    /// dataset's DataSource must not be null, since its PropertyChanged is subscribed too. The four
    /// names raised at the end refresh the display properties that depend on the source.
    /// </summary>
    public MIROLIX.Data.MIROLIX_DataSet DataSet_Source
      {
      get { return m_pDataSet_Source ; }
      set
        {
        if ( value != m_pDataSet_Source )
            {
            if ( m_pDataSet_Source != null )
                {
                m_pDataSet_Source.AlertEvent -= new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                }
                
            m_pDataSet_Source = value ;
            if ( m_pDataSet_Source != null )
                {
                m_pDataSet_Source.EventLogger = this.EventLogger;
                m_pDataSet_Source.PropertyChanged -= new PropertyChangedEventHandler ( _handleDataSet_PropertyChanged ) ;
                m_pDataSet_Source.PropertyChanged += new PropertyChangedEventHandler ( _handleDataSet_PropertyChanged ) ;
          
                m_pDataSet_Source.DataSource.PropertyChanged -= new PropertyChangedEventHandler( _handleDataSet_PropertyChanged );
                m_pDataSet_Source.DataSource.PropertyChanged += new PropertyChangedEventHandler( _handleDataSet_PropertyChanged );
                
                m_pDataSet_Source.AlertEvent -= new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                m_pDataSet_Source.AlertEvent += new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                m_pDataSet_Source.Alerts = this.AlertMgr.Alerts;
                }
            this.FirePropertyChanged( "DataSet_Source" );
            this.FirePropertyChanged( "SourceDisplayName" );
            this.FirePropertyChanged( "DSNSourceEnumHashCode" );
            this.FirePropertyChanged( "CanDeleteAfterTransfer" );
            }
        }
      }

    /// <summary>
    /// Wires the new destination the same way as DataSet_Source. It also switches on
    /// LiveModeKeyFields when the process is already live, because IsLiveProcess only reaches a
    /// destination that exists at the time it is set.
    /// </summary>
    public MIROLIX.Data.MIROLIX_DataSet DataSet_Dest
      {
      get { return m_pDataSet_Dest ; }
      set
        {
        if ( value != m_pDataSet_Dest )
            {
            //Detach from the old event
            if ( m_pDataSet_Dest != null )
                {
                m_pDataSet_Dest.AlertEvent -= new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                }

            m_pDataSet_Dest = value ;
            if ( m_pDataSet_Dest != null )
                {
                m_pDataSet_Dest.EventLogger = this.EventLogger;
                m_pDataSet_Dest.PropertyChanged -= new PropertyChangedEventHandler ( _handleDataSet_PropertyChanged ) ;
                m_pDataSet_Dest.PropertyChanged += new PropertyChangedEventHandler ( _handleDataSet_PropertyChanged ) ;
          
                m_pDataSet_Dest.DataSource.PropertyChanged -= new PropertyChangedEventHandler( _handleDataSet_PropertyChanged );
                m_pDataSet_Dest.DataSource.PropertyChanged += new PropertyChangedEventHandler( _handleDataSet_PropertyChanged );


                m_pDataSet_Dest.AlertEvent -= new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                m_pDataSet_Dest.AlertEvent += new MIROLIX.Data.MIROLIX_OnAlert( handleDataSetEvent );
                m_pDataSet_Dest.Alerts = this.AlertMgr.Alerts;
                
                if (m_bIsLiveProcess)
                {
                    m_pDataSet_Dest.LiveModeKeyFields = true;
                }
                }
            this.FirePropertyChanged( "DataSet_Dest" );
            this.FirePropertyChanged( "DestDisplayName" );
            this.FirePropertyChanged( "DSNDestEnumHashCode" );
            }
        }
      }

    
    /// <summary>
    /// Never returns null: the first read creates an empty list, so callers may add to it at once.
    /// </summary>
    public BindingList<MIROLIX_SyncFieldMapping> FieldMappings
      {
      get
        {
        if ( m_aFieldMappings == null )
          {
          m_aFieldMappings = new BindingList<MIROLIX_SyncFieldMapping>();
          }
        return m_aFieldMappings ; 
        }
      }

    /// <summary>
    /// Like FieldMappings, created empty on first read.
    /// </summary>
    public BindingList<MIROLIX_DataSetUpdateField> DestUpdateFields
      {
      get
        {
        if ( m_aDestUpdateFields == null )
          {
          m_aDestUpdateFields = new BindingList<MIROLIX_DataSetUpdateField>();
          }
        return m_aDestUpdateFields ; 
        }
      }

    /// <summary>
    /// Reads the field rather than the property, so asking does not create the list; a list never
    /// created counts as having no mappings.
    /// </summary>
    public bool MappingsExist
      {
      get
        {
        if ( m_aFieldMappings == null )
          {
          return false;
          }

        return ( m_aFieldMappings.Count > 0 );
        }
      }

    /// <summary>
    /// False whenever there is no destination dataset; otherwise it passes on the destination's own
    /// answer.
    /// </summary>
    public bool AdvancedMappingsAvailable
    {
        get
        {
            bool bRet = false;
            if (null != this.DataSet_Dest)
            {
                bRet = this.DataSet_Dest.AdvancedMappingsAvailable;
            }
            return bRet;
        }
    }

    /// <summary>
    /// Alert events from either dataset are passed to the source dataset's onAlert, so the source
    /// dataset handles alerts for both sides.
    /// </summary>
    public void handleDataSetEvent(object sender, MIROLIX.Data.MIROLIX_DataSet_EventArgs eEventInfo)
    {
        this.DataSet_Source.onAlert(sender, eEventInfo);
    }

    /// <summary>
    /// A "Columns" change discards the current mappings and pairs the columns again by position. A
    /// "ColumnNames" change only refreshes the mapping captions. Either way the same name is raised
    /// again on the process, which also sets DataChanged.
    /// </summary>
    private void _handleDataSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("Columns"))
        {
        createDefaultMappings();
        }
      else if ( e.PropertyName.Equals( "ColumnNames" ) )
        {
        refreshFieldMappingNames();
        }
      FirePropertyChanged( e.PropertyName );
    }


    /// <summary>
    /// Does nothing here; subclasses can override it to react to alerts.
    /// </summary>
    public virtual void onAlert(object sender, MIROLIX.Data.MIROLIX_DataSet_EventArgs eEventInfo)
    {
    }
    #endregion


    #region More Methods

    /// <summary>
    /// Replaces the source dataset's dynamic filters with those for this process. A filter with a
    /// positive FilterId is handed over whole. Any other filter uses FieldIndex as a 1-based
    /// mapping row: for example, FieldIndex 2 picks row 1, takes that row's destination column, and
    /// filters the source column mapped to it. It returns at once, without clearing, if the list or
    /// either dataset is missing. Exceptions are logged, not thrown.
    /// </summary>
    public void applyDynamicSourceFilters ( List<MIROLIX_SyncProcessFilter> pFilters )
      {
      try
        {
        if ( pFilters == null ) return ;
        if ( this.DataSet_Source == null ) return ;
        if ( this.DataSet_Dest == null ) return ;

        this.DataSet_Source.clearDynamicFilters();
        foreach ( MIROLIX_SyncProcessFilter pFilter in pFilters )
          {
          if ( pFilter.ProcessId == this.ProcessID )
            {
            if ( pFilter.FilterId > 0 )
              {
              this.DataSet_Source.applyDynamicDataFilter( pFilter );
              }
            else
              {
              // An index of 0, or one beyond the mapping count, leaves this null, and the filter
              // is skipped.
              DataColumn pDestField = null;
              //Get the source field mapping that corresponds to the dest field
              if ( ( pFilter.FieldIndex - 1 >= 0 ) && ( pFilter.FieldIndex - 1 < this.FieldMappings.Count ) )
                {
                // The destination field of the mapping row, which is then resolved back to its
                // source column.
                pDestField = this.FieldMappings[ pFilter.FieldIndex - 1 ].DestField;
                }


              if ( pDestField != null )
                {
                // now get the source field matching the field mapping above
                DataColumn pSourceColumn = this.getSourceFieldByDestinationMapping( pDestField );
                // The source column may be null when no mapping points at the destination column;
                // that value is passed on as it is.
                this.DataSet_Source.applyDynamicDataFilter( pSourceColumn , pFilter.FilterValue , pFilter.ComparisonOperator , true );
                }
              }
            }
          }
        // With an empty list no filter call notifies, so this raise is what tells listeners the
        // filters were cleared.
        if ( pFilters.Count <= 0 )
          {
          //This update triggers clientstate update events.
          this.DataSet_Source.FirePropertyChanged( "DataSetFilters" );
          }
        }
      catch ( Exception ex )
        {
        this.EventLogger.logException( ex );
        }
      }

    /// <summary>
    /// Builds the destination dataset's filter list for this process. A null list sets that list to
    /// null. A filter with FieldIndex 0 or less replaces the list with a new empty one, which drops
    /// filters added before it from earlier entries in the loop. A positive FilterId is applied
    /// whole. Any other FieldIndex, minus one, is looked up as a source column ordinal to find the
    /// destination column. Exceptions are logged.
    /// </summary>
    public void applyDynamicSourceFilters_ForDestination ( List<MIROLIX_SyncProcessFilter> pFilters )
      {
      try
        {
        if ( this.DataSet_Source == null ) return ;
        if ( this.DataSet_Dest == null ) return ;

        if ( pFilters == null )
          {
          this.DataSet_Dest.DataFilters_ForDestination = null;
          return;
          }
        if ( this.DataSet_Dest.DataFilters_ForDestination != null )
          {
          this.DataSet_Dest.DataFilters_ForDestination.Clear();
          }
        foreach ( MIROLIX_SyncProcessFilter pFilter in pFilters )
          {
          if ( pFilter.ProcessId == this.ProcessID )
            {
            if ( pFilter.FieldIndex <= 0 )
              {
              this.DataSet_Dest.DataFilters_ForDestination = new BindingList<MIROLIX_DataSetFilter>();
              }
            else if ( pFilter.FilterId > 0 )
              {
              this.DataSet_Dest.applyDynamicDataFilter_ForDestination( pFilter );
              }
            else
              {
              DataColumn pDestField = null;
              // The range check uses the mapping count, but the lookup below matches the value
              // against source column ordinals, not mapping rows.
              if ( ( pFilter.FieldIndex - 1 >= 0 ) && ( pFilter.FieldIndex - 1 < this.FieldMappings.Count ) )
                {
                pDestField = this.getDestFieldBySourceFieldIndex( pFilter.FieldIndex - 1 );
                }
              if ( pDestField != null )
                {
                this.DataSet_Dest.applyDynamicDataFilter_ForDestination( pDestField , pFilter.FilterValue );
                }
              }
            }
          }
        }
      catch ( Exception ex )
        {
        this.EventLogger.logException( ex );
        }
      }


    /// <summary>
    /// Adds a row that pairs the source and destination columns at the next free position, kept
    /// within both column ranges. With 5 source columns, 3 destination columns and 2 existing
    /// mappings, both columns at position 2 are used. At 4 mappings the position stays 2, so the
    /// last destination column is paired again.
    /// </summary>
    public void addFieldMapping ( )
      {
      // Get dataset source column ordinal and matching dataset dest column ordinal
      if ( this.DataSet_Source == null || this.DataSet_Dest == null ) return ;
      if ( this.DataSet_Source.Columns.Count <= 0 || this.DataSet_Dest.Columns.Count <= 0 ) return ;

      int nCountOfMaps = this.FieldMappings.Count;
      int nMinCount = Math.Min( DataSet_Source.Columns.Count - 1 , nCountOfMaps );
      nMinCount = Math.Min( DataSet_Dest.Columns.Count - 1 , nMinCount );
      MIROLIX_SyncFieldMapping fieldMapping = new MIROLIX_SyncFieldMapping( DataSet_Source.Columns[ nMinCount ] , DataSet_Dest.Columns[ nMinCount ] );

      this.addFieldMapping( fieldMapping );
      }

    /// <summary>
    /// Ignores null and an object already in the list. Index records the row position at the time
    /// it is added.
    /// </summary>
    public void addFieldMapping ( MIROLIX_SyncFieldMapping pNewMapping )
      {
      if ( pNewMapping == null ) return ;

      if ( this.FieldMappings.Contains( pNewMapping ) ) return ;

      pNewMapping.Index = this.FieldMappings.Count;
      this.FieldMappings.Add( pNewMapping );
      FirePropertyChanged( "MappingsExist" );
      FirePropertyChanged( "AdvancedMappingsAvailable" );
      }

    /// <summary>
    /// Removing a row leaves the Index values of later rows as they were.
    /// </summary>
    public void removeFieldMapping( MIROLIX_SyncFieldMapping pMapping)
      {
      if (pMapping == null) return;

      if (!FieldMappings.Contains(pMapping)) return;
      FieldMappings.Remove(pMapping);
      FirePropertyChanged("MappingsExist");
      FirePropertyChanged("AdvancedMappingsAvailable");
      }
    
    /// <summary>
    /// Shifts every source column below the row up by one and drops the last row, so each
    /// destination column keeps its row. For example, A→X, B→Y, C→Z with the first row chosen
    /// becomes B→X, C→Y. No PropertyChanged is raised.
    /// </summary>
    public void removeSourceFieldFromMapping ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return ;
      if ( ! FieldMappings.Contains( pMapping ) ) return ;
      int nMappingIndex = FieldMappings.IndexOf( pMapping );
      if ( nMappingIndex < 0 ) return ;

      for ( int i = nMappingIndex ; i < this.FieldMappings.Count - 1 ; i++ )
        {
        this.FieldMappings[ i ].SourceField = this.FieldMappings[ i + 1 ].SourceField;
        }
      this.FieldMappings.RemoveAt( this.FieldMappings.Count - 1 );
      }

    /// <summary>
    /// Mirror of removeSourceFieldFromMapping: destination columns shift up, source columns stay,
    /// and the last row, with its source column, is removed.
    /// </summary>
    public void removeDestinationFieldFromMapping ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return ;
      if ( ! FieldMappings.Contains( pMapping ) ) return ;
      int nMappingIndex = FieldMappings.IndexOf( pMapping );
      if ( nMappingIndex < 0 ) return ;

      for ( int i = nMappingIndex ; i < this.FieldMappings.Count - 1 ; i++ )
        {
        this.FieldMappings[ i ].DestField = this.FieldMappings[ i + 1 ].DestField;
        }
      this.FieldMappings.RemoveAt( this.FieldMappings.Count - 1 );
      }
    
    /// <summary>
    /// Moves the whole row one place up and returns its new position. It returns -1 for null or
    /// unknown rows, and 0 when the row is already first. Remove and Insert each raise the
    /// BindingList's ListChanged.
    /// </summary>
    public int moveFieldMappingUp ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      int nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex <= 0 ) return nIndex ; // already at top

      FieldMappings.Remove( pMapping );
      FieldMappings.Insert( index: nIndex - 1 , item: pMapping );
      return FieldMappings.IndexOf( pMapping );
      }

    /// <summary>
    /// Moves the whole row one place down and returns its new position, or its current position
    /// when it is already last.
    /// </summary>
    public int moveFieldMappingDown ( MIROLIX_SyncFieldMapping pMapping )
      {
      int nIndex;

      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex == FieldMappings.Count - 1 ) return nIndex ; // already at bottom

      FieldMappings.Remove( pMapping );
      FieldMappings.Insert( index: nIndex + 1 , item: pMapping );

      return FieldMappings.IndexOf( pMapping );
      }

    /// <summary>
    /// Swaps only the source columns of this row and the next; the row objects stay in place. The
    /// returned position is where the chosen source column now sits.
    /// </summary>
    public int moveSourceFieldMappingDown ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      int nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex == FieldMappings.Count - 1 ) return nIndex ; // Already at bottom

      //Swap source fields
      DataColumn src = pMapping.SourceField;
      pMapping.SourceField = FieldMappings[ nIndex + 1 ].SourceField;
      FieldMappings[ nIndex + 1 ].SourceField = src ;

      return nIndex+1;
      }

    /// <summary>
    /// Destination-side twin of moveSourceFieldMappingDown: the destination columns of the two rows
    /// trade places.
    /// </summary>
    public int moveDestinationFieldMappingDown ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      int nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex == FieldMappings.Count - 1 ) return nIndex ; // Already at bottom

      //Swap destination fields
      DataColumn dest = pMapping.DestField;
      pMapping.DestField = FieldMappings[ nIndex + 1 ].DestField;
      FieldMappings[ nIndex + 1 ].DestField = dest ;

      return nIndex + 1 ;
      }

    /// <summary>
    /// Swaps source columns with the row above and returns the position that now holds the chosen
    /// source column.
    /// </summary>
    public int moveSourceFieldMappingUp ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      int nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex == 0 ) return nIndex ; // Already at top

      //swap source field
      DataColumn src = pMapping.SourceField;
      pMapping.SourceField = FieldMappings[ nIndex - 1 ].SourceField;
      FieldMappings[ nIndex - 1 ].SourceField = src ;

      return nIndex - 1 ;
      }

    /// <summary>
    /// Swaps destination columns with the row above, and returns 0 without a swap when the row is
    /// first.
    /// </summary>
    public int moveDestinationFieldMappingUp ( MIROLIX_SyncFieldMapping pMapping )
      {
      if ( pMapping == null ) return -1 ;

      if ( !FieldMappings.Contains( pMapping ) ) return -1 ;
      int nIndex = FieldMappings.IndexOf( pMapping );
      if ( nIndex == 0 ) return nIndex ; // Already at top

      //swap dest fields
      DataColumn dest = pMapping.DestField;
      pMapping.DestField = FieldMappings[ nIndex - 1 ].DestField ;
      FieldMappings[ nIndex - 1 ].DestField = dest ;

      return nIndex - 1 ;
      }

    /// <summary>
    /// Always clears the mappings first, so missing datasets leave an empty list and return false.
    /// It then pairs column i with column i up to the smallest of both column counts and the
    /// source's used-column count. For example, 6 source columns with 4 used and 5 destination
    /// columns give 4 rows.
    /// </summary>
    public bool createDefaultMappings ( )
      {
      this.FieldMappings.Clear();
      if ( DataSet_Source == null || DataSet_Dest == null )
        {
        return false;
        }

      int nMinCount = Math.Min( DataSet_Source.Columns.Count , DataSet_Dest.Columns.Count );
      nMinCount = Math.Min ( DataSet_Source.getUsedColumnsCount(), nMinCount);
      for ( int i = 0 ; i < nMinCount ; i++ )
        {
        MIROLIX_SyncFieldMapping fieldMapping = new MIROLIX_SyncFieldMapping( DataSet_Source.Columns[ i ] , DataSet_Dest.Columns[ i ] );
        this.addFieldMapping( fieldMapping );
        }

      return true;
      }
    
    /// <summary>
    /// After the destination's columns are rebuilt, this points each update field back at the
    /// current column object with the same ordinal, matched by position rather than by identity.
    /// </summary>
    public void refreshDataSetDestUpdateFields()
      {
      if ( this.DataSet_Dest == null ) return ;
      if ( this.DestUpdateFields == null ) return ;
      foreach ( DataColumn pCol in this.DataSet_Dest.Columns )
        {
        for ( int nCount = this.DestUpdateFields.Count , i = 0 ; i < nCount ; i++ )
          {
          MIROLIX_DataSetUpdateField pUpdate = this.DestUpdateFields[ i ];
          if ( ( pUpdate != null ) && ( pUpdate.DestinationField.Ordinal == pCol.Ordinal ) )
            {
            this.DestUpdateFields[ i ].DestinationField = pCol ;
            }
          }
        }
      }

    /// <summary>
    /// Asks each mapping to raise "ColumnName" so that bound grids show renamed columns; the
    /// mappings themselves are not changed.
    /// </summary>
    public bool refreshFieldMappingNames()
      {
      if ( DataSet_Source == null || DataSet_Dest == null )
        {
        return false;
        }


      foreach ( MIROLIX_SyncFieldMapping p in FieldMappings )
        {
        p.FirePropertyChanged( "ColumnName" );
        }

      return true;
      }
    
    public void clearAllFieldMappings ( )
      {
      if ( this.FieldMappings.Count > 0 )
        {
        this.FieldMappings.Clear();
        }
      }

    /// <summary>
    /// Gives the mapped source columns in ascending ordinal order, sorted by insertion. A column
    /// with an equal ordinal goes after those already placed, and a column mapped twice appears
    /// twice. For example, ordinals 3, 1, 3 give 1, 3, 3. Filter columns not already present are
    /// then added at the end, unsorted.
    /// </summary>
    public List<DataColumn> getSourceMappedColumns ( )
      {
      //this function returns the list of sorted columns used by the field mappings.
      List<DataColumn> aRet = new List<DataColumn>();
      foreach ( MIROLIX_SyncFieldMapping pFieldMap in FieldMappings )
        {
        int i = 0;
        foreach ( DataColumn pCol in aRet )
          {
          if ( pFieldMap.SourceField.Ordinal >= pCol.Ordinal )
            {
            i++;
            }
          else
            {
            break;
            }
          }
        aRet.Insert( i , pFieldMap.SourceField );
        }


      //Now add any columns used in the filter
      foreach ( MIROLIX_DataSetFilter pFilter in this.DataSet_Source.DataFilters )
        {
        if ( !aRet.Contains( pFilter.FilterField ) )
          {
          aRet.Add( pFilter.FilterField );
          }
        }



      return aRet;
      }

    /// <summary>
    /// Each destination column appears once. A row counts unless its source column carries the
    /// include-in-merge extended property set to false; a source column without that property is
    /// always included. The cast assumes the stored value is a bool.
    /// </summary>
    public List<DataColumn> getRequiredDestMappedColumns ( )
      {
      List<DataColumn> aRet = new List<DataColumn>();

      foreach ( MIROLIX_SyncFieldMapping pFieldMap in FieldMappings )
        {
        if ( !aRet.Contains( pFieldMap.DestField ) )
          {
          if ( ( pFieldMap.SourceField.ExtendedProperties != null ) && ( pFieldMap.SourceField.ExtendedProperties.Contains( Data.MIROLIX_DataSet.COL_EXTENDEDPROP_INCLUDEINMERGE ) ) )
            {
            if ( (bool)pFieldMap.SourceField.ExtendedProperties[ Data.MIROLIX_DataSet.COL_EXTENDEDPROP_INCLUDEINMERGE ] )
              {
              aRet.Add( pFieldMap.DestField );
              }
            }
          else
            {
            aRet.Add( pFieldMap.DestField );
            }
          }
        }
      return aRet;
      }

    /// <summary>
    /// Matches by object reference, and the first row wins when several rows share the destination
    /// column; null when none does.
    /// </summary>
    public DataColumn getSourceFieldByDestinationMapping ( DataColumn pCol )
      {
      if ( pCol == null ) return null ;

      foreach ( MIROLIX_SyncFieldMapping pFieldMap in this.FieldMappings )
        {
        if ( pFieldMap.DestField == pCol )
          {
          return pFieldMap.SourceField ;
          }
        }
      return null ;
      }

    /// <summary>
    /// Matches on the destination column's ordinal instead of the reference; the first match wins.
    /// </summary>
    public DataColumn getSourceFieldByDestinationFieldIndex( int nIndex )
      {
      foreach ( MIROLIX_SyncFieldMapping pFieldMap in this.FieldMappings )
        {
        if ( pFieldMap.DestField.Ordinal == nIndex )
          {
          return pFieldMap.SourceField ;
          }
        }
      return null ;
      }
    /// <summary>
    /// Reverse lookup by source ordinal; applyDynamicSourceFilters_ForDestination passes it a
    /// 1-based filter index minus one.
    /// </summary>
    public DataColumn getDestFieldBySourceFieldIndex ( int nIndex )
      {
      foreach ( MIROLIX_SyncFieldMapping pFieldMap in this.FieldMappings )
        {
        if ( pFieldMap.SourceField.Ordinal == nIndex )
          {
          return pFieldMap.DestField ;
          }
        }
      return null ;
      }
    #endregion

    #region XML

    /// <summary>
    /// Reads the field, not AlertMgr, so a process that never made an alert manager writes nothing
    /// and does not create one.
    /// </summary>
    protected void alertsToXml ( XmlWriter pXmlDest )
      {
      if ( pXmlDest == null )
        {
        return ;
        }
      if ( ( m_pAlertMgr == null ) || ( m_pAlertMgr.Alerts.Count <= 0 ) )
        {
        return ;
        }
      AlertMgr.toXml( pXmlDest );
      }
    
    /// <summary>
    /// Goes through AlertMgr, so reading creates the manager when needed before loading the alerts
    /// from the node.
    /// </summary>
    public void alertsFromXml( XmlNode pNode)
      {
      if ( pNode == null )
        {
        return ;
        }

      AlertMgr.fromXml( pNode );
      }
    #endregion

  }
}
