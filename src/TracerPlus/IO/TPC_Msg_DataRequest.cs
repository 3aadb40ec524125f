using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using MIROLIX.Data;
using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// This handles a TP Message of Type: [Data], ID: [RequestData]
    /// Used by the client to request data(from the TP Server), for synchronization purposes
    /// </summary>
    public class TPC_Msg_DataRequest : TPC_Msg_Base
    {

        /// <summary>
        /// Min number of records for each message
        /// </summary>
        private const int INT_MIN_RECORDS_PER_MSG = 1;
		
        private eTPC_SyncDirection m_eSyncDirection;
        private eMIROLIX_SyncUpdateType m_eSyncUpdateType;
        private bool m_bRecordCountOnly;
        private int m_nRecordsPerMsg;
        private int m_nRecordCount;
        private eTPC_TPDataTableType m_eTPDataTableType;
        private List<DataColumn> m_aSyncFields;
        private List<string> m_aUpdateFields;
        private eMIROLIX_DataSetFilterType m_eFilterType;
        private List<MIROLIX_DataSetFilter> m_aDataFilters;
        private int m_nSessionIndex = -1;
        private int m_nDDFieldIndex = -1;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pOwner">Message handler to use</param>
        public TPC_Msg_DataRequest(ITPC_MsgHandler pOwner)
			: base(pOwner)
        {
            this.MessageType = eTPC_MsgType.Data;
            this.MessageID = eTPC_MsgID.RequestData;
        }

        #region Properties

        public bool RecordCountOnly
        {
            get { return m_bRecordCountOnly; }
            set { m_bRecordCountOnly = value; }
        }

        /// <summary>
        /// Records per message
        /// </summary>
        public int RecordsPerMsg
        {
            get
            {
                // Clamped on read as well as write because processMessage assigns the field
                // directly, bypassing the setter; e.g. a received recs_pmsg of 0 is reported here
                // as 1.
                if (m_nRecordsPerMsg < INT_MIN_RECORDS_PER_MSG)
                    m_nRecordsPerMsg = INT_MIN_RECORDS_PER_MSG;
                return m_nRecordsPerMsg;
            }
            set
            {
                if (value < INT_MIN_RECORDS_PER_MSG)
                    value = INT_MIN_RECORDS_PER_MSG;
                m_nRecordsPerMsg = value;
            }

        }

        public eTPC_SyncDirection SyncDirection
        {
            get { return m_eSyncDirection; }
            set { m_eSyncDirection = value; }
        }

        public eTPC_TPDataTableType TPDataTableType
        {
            get { return m_eTPDataTableType; }
            set { m_eTPDataTableType = value; }
        }

        public int SessionIndex
        {
            get { return m_nSessionIndex; }
            set { m_nSessionIndex = value; }
        }

        public int DropDownFieldIndex
        {
            get { return m_nDDFieldIndex; }
            set { m_nDDFieldIndex = value; }
        }

        /// <summary>
        /// Total num of records on client
        /// </summary>
        public int RecordCount
        {
            get { return m_nRecordCount; }
            set { m_nRecordCount = value; }
        }

        /// <summary>
        /// The type of sync update requested
        /// </summary>
        public eMIROLIX_SyncUpdateType SyncUpdateType
        {
            get { return m_eSyncUpdateType; }
            set { m_eSyncUpdateType = value; }
        }

        /// <summary>
        /// The collection of sync fields for the data request
        /// </summary>
        public List<DataColumn> SyncFields
        {
            // Created on first access, so callers and createMessage can iterate without a null
            // check; the list is never null once read.
            get
            {
                if (m_aSyncFields == null)
                    m_aSyncFields = new List<DataColumn>();
                return m_aSyncFields;
            }
        }

        public List<string> UpdateFields
        {
            get
            {
                if (m_aUpdateFields == null)
                    m_aUpdateFields = new List<string>();
                return m_aUpdateFields;
            }
        }

        /// <summary>
        /// The type of filter to use for the criteria, Manditory = AND, Optional = OR
        /// </summary>
        public eMIROLIX_DataSetFilterType FilterType
        {
            get { return m_eFilterType; }
            set { m_eFilterType = value; }
        }

        /// <summary>
        /// The collection of MIROLIX_DataSetFilters to use for the client data request
        /// </summary>
        public List<MIROLIX_DataSetFilter> DataFilters
        {
            get
            {
                if (m_aDataFilters == null)
                    m_aDataFilters = new List<MIROLIX_DataSetFilter>();
                return m_aDataFilters;
            }
            // Assigning null is allowed; the getter then hands back a fresh empty list on the next
            // read.
            set { m_aDataFilters = value; }
        }

        #endregion //Properties


        #region Public Methods
        /// <summary>
        /// Adds the column used to syncronize the record.
        /// The column <c>ExtendedProperties</c> can be used to identify the field index
        /// </summary>
        /// <param name="pColumn"></param>
        public void addSyncField(DataColumn pColumn)
        {
            // Duplicates are detected by reference, not by column name, so two distinct DataColumn
            // objects with the same name are both kept.
            if (SyncFields.Contains(pColumn)) { return; }

            SyncFields.Add(pColumn);
        }

        /// <summary>
        /// Adds a field to the list of fields to update when syncing.
        /// </summary>
        /// <param name="sFieldname">The field name</param>
        public void addUpdateField(string sFieldname)
        {
            // Matching is by exact, case-sensitive string, so "Qty" and "qty" are both added.
            if (UpdateFields.Contains(sFieldname)) { return; }
            UpdateFields.Add(sFieldname);
        }

        /// <summary>
        /// This message overrides the default implementation,
        /// This sub-class must call this in order to get the other data
        /// </summary>
        public override bool createMessage()
        {
            bool bSuccess = false;

            try
            {
                XmlWriter pWriter = _openAndWriteMsgPrefix();//get xml writer(stream) open for busines

                #region Write Message Specific Stuff

                pWriter.WriteStartElement("md");

                pWriter.WriteStartElement("opts");

                // GetHashCode on an enum returns its underlying integer, so the numeric value goes
                // on the wire; processMessage reads it back with Convert.ToInt32 and a cast, so
                // renumbering enum members breaks compatibility with peers.
                pWriter.WriteElementString("syncdir", this.SyncDirection.GetHashCode().ToString());
                pWriter.WriteElementString("syncut", this.SyncUpdateType.GetHashCode().ToString());
                pWriter.WriteElementString("dttype", this.TPDataTableType.GetHashCode().ToString());
                pWriter.WriteElementString("s_idx", this.SessionIndex.ToString());
                pWriter.WriteElementString("dd_idx", this.DropDownFieldIndex.ToString());
                // bool.ToString writes "True" or "False", which Convert.ToBoolean on the reading
                // side accepts.
                pWriter.WriteElementString("rcnt_only", this.RecordCountOnly.ToString());
                // Written through the property, so the value sent is at least 1.
                pWriter.WriteElementString("recs_pmsg", this.RecordsPerMsg.ToString());
                pWriter.WriteElementString("ttlrecs", this.RecordCount.ToString());

                #region syncfields
                pWriter.WriteStartElement("flds");
                foreach (DataColumn pCol in this.SyncFields)
                {
                    pWriter.WriteStartElement("fn");//using "fn" so we re-use the same element names as the other message
                    // f_idx is only written when the column carries the field-index extended
                    // property; columns created by processMessage never have it.
                    if (pCol.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                        pWriter.WriteAttributeString("f_idx", pCol.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX].ToString());
                    pWriter.WriteString(pCol.ColumnName);
                    pWriter.WriteEndElement();
                }
                pWriter.WriteEndElement();
                #endregion //syncfields

                #region update fields
                if (UpdateFields != null && UpdateFields.Count > 0)
                {
                    String sEl = "updatefields";
                    // A DeleteExisting request sends the same field list under "deletefields"
                    // instead of "updatefields".
                    if (this.SyncUpdateType == eMIROLIX_SyncUpdateType.DeleteExisting)
                        sEl = "deletefields";
                    pWriter.WriteStartElement(sEl);
                    foreach (string sField in UpdateFields)
                    {
                        pWriter.WriteElementString("fn", sField);
                    }
                    pWriter.WriteEndElement();
                }
                #endregion //update fields

                #region filters
                if (DataFilters != null && DataFilters.Count > 0)
                {
                    pWriter.WriteStartElement("filterfields");
                    // Unlike the numeric options, the filter type is written as the enum member
                    // name, not its integer value.
                    pWriter.WriteAttributeString("filtertype", this.FilterType.ToString());

                    foreach (MIROLIX_DataSetFilter filter in this.DataFilters)
                    {
                        // Null entries in DataFilters are skipped rather than failing the whole
                        // message.
                        if (filter == null) 
							continue;
                        filter.toXml(pWriter);
                    }
                    pWriter.WriteEndElement();
                }



                #endregion //filters

                // "opts" is closed only here, so flds and the optional sections are nested inside
                // it; "md" is closed next and "msg" in _writeMsgSuffixAndClose.
                pWriter.WriteEndElement();//end opts

                //end the message
                pWriter.WriteEndElement();
                #endregion //Write Message Specific Stuff

                _writeMsgSuffixAndClose(pWriter);
                // Base createMessage runs only after the body is complete and the writer closed.
                base.createMessage();
                bSuccess = true;
            }
            catch(Exception caught)
            {
                bSuccess = false;
                writeExceptionToLog(caught);
            }
            return bSuccess;
        }

        /// <summary>
        /// Processes the response for a data syncronization for the given client
        /// </summary>
        public override bool processMessage()
        {
            bool bSyncRequestSuccess = false;

            try
            {
                if (this.TPSyncClient != null)
                    this.TPSyncClient.NextExpectedMessage = null;

                if (XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[MIROLIX_SSMessage_System_DataRequest.ProcessMessage]", eMIROLIX_SSLoggingLevel.CriticalError);
                    return false;
                }

                //move to the first element
                bSyncRequestSuccess = XMLReader.ReadToFollowing("msg");

                #region Read Message Specific Stuff
                if (bSyncRequestSuccess)
                    bSyncRequestSuccess = XMLReader.ReadToFollowing("md");

                if (bSyncRequestSuccess)
                    bSyncRequestSuccess = XMLReader.ReadToFollowing("opts");

                if (bSyncRequestSuccess)
                    bSyncRequestSuccess = XMLReader.ReadToFollowing("syncdir");


                if (bSyncRequestSuccess)//SYNCDIR
                {
                    try
                    {
                        // Default set before the read so a missing or non-numeric value still
                        // leaves FromServer.
                        this.SyncDirection = eTPC_SyncDirection.FromServer;
                        
                        
                        string syncdir = XMLReader.ReadElementString("syncdir");
                        this.SyncDirection = (eTPC_SyncDirection)Convert.ToInt32(syncdir);
                    }
                    catch (Exception) { this.SyncDirection = eTPC_SyncDirection.FromServer; }

                    // The update type follows; a missing or non-numeric value leaves it as it is.
                    try
                    {
                        string syncut = XMLReader.ReadElementString("syncut");
                        this.SyncUpdateType = (eMIROLIX_SyncUpdateType)Convert.ToInt32(syncut);
                    }
                    catch (Exception) { }
                }

                // The reader is normally on dttype already; otherwise it searches forward for it.
                if (bSyncRequestSuccess && !XMLReader.Name.Equals("dttype"))
                    bSyncRequestSuccess = XMLReader.ReadToFollowing("dttype");


                if (bSyncRequestSuccess)
                {
                    try
                    {
                        this.TPDataTableType = eTPC_TPDataTableType.Session;

                        string dttype = XMLReader.ReadElementString("dttype");
                        this.TPDataTableType = (eTPC_TPDataTableType)Convert.ToInt32(dttype);
                    }
                    catch (Exception) { this.TPDataTableType = eTPC_TPDataTableType.Session; }

                    // The following reads rely on elements appearing in exactly the order
                    // createMessage writes them; ReadElementString throws if the current element
                    // has another name, and the catch falls back to the default.
                    try
                    {
                        string s_id = XMLReader.ReadElementString("s_idx");
                        this.SessionIndex = Convert.ToInt32(s_id);
                    }
                    catch (Exception) { this.SessionIndex = -1; }

                    try
                    {
                        string dd_id = XMLReader.ReadElementString("dd_idx");
                        this.DropDownFieldIndex = Convert.ToInt32(dd_id);
                    }
                    catch (Exception) { this.DropDownFieldIndex = -1; }

                    try
                    {
                        string rcntonly = XMLReader.ReadElementString("rcnt_only");
                        this.RecordCountOnly = Convert.ToBoolean(rcntonly);
                    }
                    catch (Exception) { this.RecordCountOnly = false; }

                    try
                    {
                        string rmsg = XMLReader.ReadElementString("recs_pmsg");
                        // Assigned to the field directly so the fallback of 10 survives; the
                        // getter still raises anything below 1 to 1.
                        this.m_nRecordsPerMsg = Convert.ToInt32(rmsg);
                    }
                    catch (Exception) { this.m_nRecordsPerMsg = 10; }

                    try
                    {
                        // The total is read only to advance the reader past ttlrecs; RecordCount
                        // is left unchanged.
                        string ttlrecs = XMLReader.ReadElementString("ttlrecs");
                    }
                    catch (Exception) { }


                    bSyncRequestSuccess = true;
                }




                if (bSyncRequestSuccess)//FLDS
                    bSyncRequestSuccess = XMLReader.Name.Equals("flds");

                if (bSyncRequestSuccess)
                {
                    // Only the fields inside flds are sync fields; an empty flds gives none.
                    for (bool bRead = XMLReader.ReadToDescendant("fn"); bRead == true; bRead = XMLReader.ReadToNextSibling("fn"))//FN
                    {
                        if (!bRead)
                            break;

                        string fieldname = XMLReader.ReadString();
                        // Columns rebuilt here carry only the name; any f_idx attribute sent is
                        // ignored.
                        DataColumn pCol = new DataColumn(fieldname);

                        this.addSyncField(pCol);
                    }
                }

                // Set unconditionally, so any outcome that did not throw reports success even when
                // elements were missing.
                bSyncRequestSuccess = true;//[01.31.09] - disable xml validation for now
                #endregion
            }

            catch (Exception caught)
            {
                bSyncRequestSuccess = false;
                writeExceptionToLog(caught);
            }
            return bSyncRequestSuccess;
        }//processMessage

        #endregion //Public Methods

       
    }

}
