/*
 * Builds and reads the response message for a data request. createMessage opens the XML message
 * and writes an md/opts block with the table type, session and drop-down indexes, the
 * record-count-only flag, the total records and the records per message. It then writes a flds
 * list with one fn element for each column in SyncTable, and closes the message. processMessage
 * walks the same layout in the same order, fills the properties and rebuilds the columns through
 * addSyncField. Callers use the same addSyncField to register columns before createMessage. Only
 * column definitions travel in this code; no row values are written or read.
 */
using System;
using System.Data;
using System.Xml;

using MIROLIX.Data;
using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Overrides the default implementation of MIROLIX_SSMessage with syncdata(replaces raw data)
    /// Designed to be sent from the SS to the Client in response to a data request.  Contains the SyncData.
    /// </summary>
    public class TPC_Msg_DataResponse : TPC_Msg_Base
    {
        private eTPC_TPDataTableType m_eTPDataTableType;
        private bool m_bRecordCountOnly;
        private int m_nRecordsPerMsg;
        private int m_nTotalRecords;
        private int m_nExpectedMsgs;
        /// <summary>
        /// Backing store for SyncTable, created on first access.
        /// </summary>
        private System.Data.DataTable m_pDataTable;
        /// <summary>
        /// Stays -1 until set; processMessage also falls back to -1 when s_idx is missing or not
        /// numeric, and the same holds for the drop-down index below.
        /// </summary>
        private int m_nSessionIndex = -1;
        private int m_nDDFieldIndex = -1;

        public TPC_Msg_DataResponse(ITPC_MsgHandler pOwner)
			: base(pOwner)
        {
            this.MessageType = eTPC_MsgType.Data;
            this.MessageID = eTPC_MsgID.ResponseData;
        }

        #region Properties
        public bool RecordCountOnly
        {
            get { return m_bRecordCountOnly; }
            set { m_bRecordCountOnly = value; }
        }

        /// <summary>
        /// Sent as ttlrecs; a failed read in processMessage leaves 0.
        /// </summary>
        public int TotalRecords
        {
            get { return m_nTotalRecords; }
            set { m_nTotalRecords = value; }
        }

        /// <summary>
        /// Stored as given, with no lower bound, so a failed read in processMessage leaves 0 here.
        /// </summary>
        public int RecordsPerMsg
        {
            get { return m_nRecordsPerMsg; }
            set { m_nRecordsPerMsg = value; }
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
        /// Never returns null, so callers and addSyncField can add columns without checking.
        /// </summary>
        public System.Data.DataTable SyncTable
        {
            get
            {
                if(m_pDataTable == null)
                    m_pDataTable = new DataTable();
                return m_pDataTable;
            }
        }

        #endregion //Properties

        #region Public Methods
        /// <summary>
        /// Adds a field to the sync table(call this instead of creating a field of your own) in
        /// order to pre-populated all of the extended properties.
        /// </summary>
        /// <param name="sFieldName">The name of the field to add</param>
        /// <param name="nFieldIndex">The index of the new field</param>
        public void addSyncField(String sFieldName, int nFieldIndex, eMIROLIX_ColExtendedProps_TPDataTypes eType)
        {
            // A repeated name is ignored, so the first registration keeps its field index and data
            // type.
            if (this.SyncTable.Columns.Contains(sFieldName)) { return;}
            System.Data.DataColumn col = new DataColumn();
            col.ColumnName = sFieldName;
            // The column is new, so these two keys cannot already be present when Add is called.
            col.ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX, nFieldIndex);

            // The enum value is stored as is; createMessage turns it into its number with
            // Convert.ToInt32 when it writes the dtype attribute.
            col.ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eType);

            this.SyncTable.Columns.Add(col);
        }

        /// <summary>
        /// Overrides the default implementation, this class continues on to fill the message up with
        /// data.
        /// </summary>
        public override bool createMessage()
        {
            try
            {
                // Must be paired with _writeMsgSuffixAndClose below; everything written in between
                // becomes the message body.
                XmlWriter pWriter = _openAndWriteMsgPrefix();//get xml writer(stream) open for busines

                #region Write Message Specific Stuff
                pWriter.WriteStartElement("md");

                pWriter.WriteStartElement("opts");

                // GetHashCode on an int-based enum gives its numeric value, which processMessage
                // casts back with Convert.ToInt32.
                pWriter.WriteElementString("dttype", this.TPDataTableType.GetHashCode().ToString());
                // These elements are written in a fixed order, and processMessage reads them in
                // the same order.
                pWriter.WriteElementString("s_idx", this.SessionIndex.ToString());
                pWriter.WriteElementString("dd_idx", this.DropDownFieldIndex.ToString());
                // bool.ToString writes "True" or "False".
                pWriter.WriteElementString("rcnt_only", this.RecordCountOnly.ToString());
                pWriter.WriteElementString("ttlrecs", this.TotalRecords.ToString());
                pWriter.WriteElementString("recs_pmsg", this.RecordsPerMsg.ToString());

                #region fields
                pWriter.WriteStartElement("flds");
                foreach (DataColumn pCol in this.SyncTable.Columns)
                {                
                    // The field index and data type that addSyncField stored go out as the f_idx
                    // and dtype attributes that processMessage reads.
                    pWriter.WriteStartElement("fn");
                    // For a column added with field index 3, this writes f_idx="3"; columns
                    // created elsewhere without the property get no attribute.
                    if (pCol.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                        pWriter.WriteAttributeString("f_idx", pCol.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX].ToString());
                    if (pCol.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE))
                        pWriter.WriteAttributeString("dtype", Convert.ToInt32(pCol.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE]).ToString());
                    pWriter.WriteString(pCol.ColumnName);
                    pWriter.WriteEndElement();
                }

                #endregion //fields

                // flds is closed before opts, so the field list sits inside opts.
                pWriter.WriteEndElement();//end flds

                pWriter.WriteEndElement();//end opts

                //end md
                pWriter.WriteEndElement();
                #endregion //Write Message Specific Stuff

                _writeMsgSuffixAndClose(pWriter);
                // Called only after the suffix has been written and the writer closed.
                base.createMessage();
                return true;

            }
            catch (Exception caught)
            {
                writeExceptionToLog(caught);
                return false;
            }

        }//createMessage


        /// <summary>
        /// Processes the response for a data syncronization for the given client
        /// </summary>
        public override bool processMessage()
        {
			bool bSuccess = false;

            try
            {
                // Clears the pending expectation before parsing, so it is cleared even when
                // parsing later fails.
                if (this.TPSyncClient != null) {this.TPSyncClient.NextExpectedMessage = null;}

                //move to the first element
                bSuccess = XMLReader.ReadToFollowing("msg");

                if (bSuccess)
                    bSuccess = XMLReader.ReadToFollowing("md");

                if (bSuccess)
                    bSuccess = XMLReader.ReadToFollowing("opts");

                #region Read Message Specific Stuff
                // ReadToFollowing searches forward from the current position, so each search
                // depends on the previous one having moved the reader.
                if (bSuccess)
                    bSuccess = XMLReader.ReadToFollowing("dttype");


                if (bSuccess)//OPTS
                {
                    // A missing or non-numeric data table type gives Session.
                    string dttype = XMLReader.ReadElementString("dttype");
                    try
                    {
                        this.TPDataTableType = (eTPC_TPDataTableType)Convert.ToInt32(dttype);
                    }
                    catch (Exception) { this.TPDataTableType = eTPC_TPDataTableType.Session; }

                    try
                    {
                        // Each ReadElementString expects the named element at the current position
                        // and leaves the reader on the next one. An element that is out of place
                        // makes that read fall back to its default.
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
                        // A value that does not read as a boolean gives false, the default passed
                        // in.
                        this.RecordCountOnly = MIROLIX_GenHelper.StringToBool(rcntonly, false);
                    }
                    catch (Exception) { this.RecordCountOnly = false; }

                    try
                    {
                        string ttlrecs = XMLReader.ReadElementString("ttlrecs");
                        this.TotalRecords = Convert.ToInt32(ttlrecs);
                    }
                    catch (Exception) { this.TotalRecords = 0; }

                    try
                    {
                        string recspmsg = XMLReader.ReadElementString("recs_pmsg");
                        this.RecordsPerMsg = Convert.ToInt32(recspmsg);
                    }
                    catch (Exception) { this.RecordsPerMsg = 0; }
                }

				// After recs_pmsg the reader normally already sits on flds; otherwise it searches
				// forward for it.
				if (bSuccess && !XMLReader.Name.Equals("flds"))//FLDS
					bSuccess = XMLReader.ReadToFollowing("flds");

                String sElFldContent;
                String sElAttributeFID;
                int nELFldContentFID = -1;
                eMIROLIX_ColExtendedProps_TPDataTypes elFldContentDataType = eMIROLIX_ColExtendedProps_TPDataTypes.Text;

                if (bSuccess)
                {
                    // The first fn is found by a forward search, and the following ones only as
                    // siblings of that first fn.
                    for (bool bRead = XMLReader.ReadToFollowing("fn"); bRead == true; bRead = XMLReader.ReadToNextSibling("fn"))//FN
                    {                       
                        // The defaults are reset for each field, so a dtype or f_idx from one fn
                        // never carries over to a field that lacks it.
                        elFldContentDataType = eMIROLIX_ColExtendedProps_TPDataTypes.Text;
                        nELFldContentFID = -1;
                        if (XMLReader.AttributeCount > 0)
                        {
                            sElFldContent = XMLReader.GetAttribute("dtype");
                            if (sElFldContent != null)
                            {
                                // int.Parse throws on a non-numeric value, which sends control to
                                // the outer catch. Columns added before that point stay in
                                // SyncTable.
                                elFldContentDataType = (eMIROLIX_ColExtendedProps_TPDataTypes)int.Parse(sElFldContent);
                            }
                            else 
                            {
                                elFldContentDataType = eMIROLIX_ColExtendedProps_TPDataTypes.Text;
                            }

                            sElAttributeFID = XMLReader.GetAttribute("f_idx");
                            if (sElAttributeFID != null)
                            {
                                // A field without f_idx keeps -1 as its index.
                                nELFldContentFID = int.Parse(sElAttributeFID);
                            }
                        }

                        // ReadString returns the element's text, which becomes the column name; a
                        // repeated name adds nothing.
                        sElFldContent = XMLReader.ReadString();
						addSyncField(sElFldContent, nELFldContentFID, elFldContentDataType);
                    }
                }

				// Any false left by the earlier searches is replaced here, so the method returns
				// false only when an exception was caught.
				bSuccess = true;//[01.31.09] - disable xml validation for now
                #endregion
            }

            catch (Exception caught)
            {
                bSuccess = false;
                writeExceptionToLog(caught);
            }
			return bSuccess;
        }//processMessage

        #endregion //Public Methods
    }//class TPC_Msg_DataResponse

}//namespace
