/*
 * Moves rows of a DataTable between the two sides as a data message. To send, callers fill
 * SyncFields, UpdateFields and DataRows, usually through the add methods. createMessage then
 * writes the options, a field list keyed by field index, and one record element per row: key
 * values come first, and image or signature columns are handed to _addBlobToMessage. To receive,
 * processMessage scans every element: the fields element adds one string column per field name to
 * DataRows, and the records element adds one row per record, filled by position. The field list
 * must be processed before the records, because each row array is sized to the columns that
 * already exist.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.IO;

using MIROLIX.Helpers;
using MIROLIX.Data;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_DataRecords : TPC_Msg_Base
    {
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_DataRecords(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            MessageType = eTPC_MsgType.Data; 
            MessageID = eTPC_MsgID.DataRecords;
        }

        #endregion
        #region Vars
        /// <summary>
        /// 
        /// </summary>
        private int m_nRecordsInMessage;
        /// <summary>
        /// 
        /// </summary>
        private int m_nTotalRecords;
        /// <summary>
        /// 
        /// </summary>
        private eTPC_TPDataTableType  m_eTPDataTableType;
        /// <summary>
        /// This allows us to identify the session in the directory structure
        /// </summary>
        private int m_nSessionIndex = -1;
        /// <summary>
        /// The nth DropDown field in the TP's fields for reference
        /// </summary>
        private int m_nDDFieldIndex = -1;
        /// <summary>
        /// 
        /// </summary>
        private List<DataColumn> m_aSyncFields;
        /// <summary>
        /// 
        /// </summary>
        private List<string> m_aUpdateFields;      
        /// <summary>
        /// 
        /// </summary>
        private int m_nExpectedMsgs;
        /// <summary>
        /// 
        /// </summary>
        private DataTable m_aDataRows;
        /// <summary>
        /// 
        /// </summary>
        private string m_sBinaryDataPath;
        /// <summary>
        /// 
        /// </summary>
        private bool m_bAppendIfNotFound;
        /// <summary>
        /// 
        /// </summary>
        private bool m_bDeleteByUpdateFields = false;

        #endregion
        #region Methods

        #region Accessors

        /// <summary>
        /// 
        /// </summary>
        public eTPC_TPDataTableType TPDataTableType { get { return m_eTPDataTableType; } set { m_eTPDataTableType = value; } }
        /// <summary>
        /// This allows us to identify the session in the directory structure
        /// </summary>
        public int SessionIndex { get { return  m_nSessionIndex; } set { m_nSessionIndex = value; } }
        /// <summary>
        /// The nth DropDown field in the TP's fields for reference
        /// </summary>
        public int DropDownFieldIndex { get { return m_nDDFieldIndex; } set { m_nDDFieldIndex = value; } }
        /// <summary>
        /// 
        /// </summary>
        public int RecordsInMessage { get { return m_nRecordsInMessage; } set { m_nRecordsInMessage = value; } }
        /// <summary>
        /// 
        /// </summary>
        public int TotalRecords { get { return m_nTotalRecords; } set { m_nTotalRecords = value; } }
        /// <summary>
        /// 
        /// </summary>
        public bool AppendIfNotFound { get { return m_bAppendIfNotFound; } set { m_bAppendIfNotFound = value; } }
        /// <summary>
        /// 
        /// </summary>
        public bool DeleteByUpdateFields { get { return m_bDeleteByUpdateFields; } set { m_bDeleteByUpdateFields = value; } }

        /// <summary>
        /// 
        /// </summary>
        public List<DataColumn> SyncFields
        {
            // The list is created empty on first read, so callers and createMessage can add to it
            // or loop over it without a null check. Setting it to null makes the next read create
            // a fresh list.
            get
            {
                //what are the needed fields for this given request???
                if (m_aSyncFields == null)
                {
                    m_aSyncFields = new List<DataColumn>();
                }
                return m_aSyncFields;
            }
            set { m_aSyncFields = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public List<string> UpdateFields
        {
            get
            {
                // This uses the same lazy creation as SyncFields. The names stored here are later
                // matched against column names with case-sensitive Equals.
                if (m_aUpdateFields == null)
                {
                    m_aUpdateFields = new List<string>();
                }
                return m_aUpdateFields;
            }
            set { m_aUpdateFields = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public DataTable DataRows
        {
            get
            {
                // The first read creates a table with no columns; addRow imports into it on the
                // sending side, and _processFieldsElement adds its columns on the receiving side.
                if (m_aDataRows == null)
                {
                    m_aDataRows = new DataTable();
                }
                return m_aDataRows;
            }
            set { m_aDataRows = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public string BinaryDataPath 
        {
            get 
            {
                if (m_sBinaryDataPath == null)
                {
                    // base directory is the the path of the exe itself
                    string sBase = AppDomain.CurrentDomain.BaseDirectory;
                    // With no value set, the path becomes the application base directory, passed
                    // through MakeDirEndInSlash, followed by "bin".
                    m_sBinaryDataPath = sBase.MakeDirEndInSlash() + "bin";// ...\bin\pictures\x.jpg
                }
                // MakeDirEndInSlash runs on every read, so a value set from outside also goes
                // through it before _addBlobToMessage appends a file name.
                return m_sBinaryDataPath.MakeDirEndInSlash(); 
            }
            set { m_sBinaryDataPath = value;}
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pColumn"></param>
        public void addSyncField(DataColumn pColumn)
        {
            // List.Contains compares DataColumn objects by reference. The same column object is
            // added only once, but a different column object with the same name is added again.
            if (SyncFields.Contains(pColumn))
            {
                return;
            }
            SyncFields.Add(pColumn);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFieldname"></param>
        public void addUpdateField(string sFieldname)
        {
            // The duplicate check is case-sensitive, so "Id" and "ID" would both be kept.
            if (UpdateFields.Contains(sFieldname))
            {
                return;
            }
            UpdateFields.Add(sFieldname);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pNewRow"></param>
        public void addRow(DataRow pNewRow)
        {
            // ImportRow copies the row into DataRows, keeping only values whose column names exist
            // there. For that reason the columns of DataRows should match the source before any
            // rows are added.
            DataRows.ImportRow(pNewRow);
        }



        #region TPC_MsgServerBase Members
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool createMessage()
        {
            bool bComplete = false;
            try
            {
                // This call passes false, where every other message class here calls the
                // parameterless form.
                XmlWriter xmlMsg = _openAndWriteMsgPrefix(false);

                // write our metadata section
                xmlMsg.WriteStartElement(TPC_Constants.MESSAGE_METATAG);
                
                // options section
                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_OPTIONS);
                // GetHashCode on an enum returns its underlying value, so the table type is sent
                // as a number rather than a name.
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_DATATABLETYPE, TPDataTableType.GetHashCode().ToString());
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_SESSIONINDEX, SessionIndex.ToString());
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_DROPDOWN_FIELD_INDEX, DropDownFieldIndex.ToString());

                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_FIELDS);
                int nFieldIndex;
                bool bFound;
                // Each sync field becomes one field-name element. Its text is the column name and
                // its index attribute is the position where the receiver puts the value.
                foreach (DataColumn syncField in SyncFields)
                {
                    // push out column indexes as opposed to names since the PT may have changed their names
                    // and thus they would be invalid
                    nFieldIndex = -1;                    

                    xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_FIELD_NAME);
                    // look in the datacolumn extended properties
                    if ((DataRows.Columns[syncField.ColumnName].ExtendedProperties != null) &&
                        DataRows.Columns[syncField.ColumnName].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                    {
                        // The stored field index takes priority over the ordinal. It is unboxed as
                        // int, so it must have been stored as an int.
                        nFieldIndex = (int)DataRows.Columns[syncField.ColumnName].ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX];
                    }
                    else
                    {
                        // this is script-side table where the indexes are not stored...
                        // but ordinals
                        nFieldIndex = DataRows.Columns[syncField.ColumnName].Ordinal;
                    }
                    xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_FIELD_INDEX, nFieldIndex.ToString()); // store field index as attribute
                    
                    // is this an indexed field?  Let them know about it..
                    bFound = false;
                    // This linear scan marks a sync field as a key when its name also appears in
                    // UpdateFields, using case-sensitive Equals.
                    foreach (string sFieldname in UpdateFields)
                    {
                        if (sFieldname.Equals(syncField.ColumnName))
                        {
                            bFound = true;
                        }
                    }
                    if (bFound)
                    {
                        // DeleteByUpdateFields decides which attribute marks the key, and the
                        // value written is always "True". Non-key fields get neither attribute.
                        if (DeleteByUpdateFields)
                        {
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_FIELD_DELETEKEY,bFound.ToString());
                        }
                        else
                        {
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_FIELD_KEY, bFound.ToString());
                        }
                    }
                    
                    xmlMsg.WriteString(syncField.ColumnName);
                    xmlMsg.WriteEndElement();
                }
                xmlMsg.WriteEndElement();   // end of field names

                // how many records do we have (in the message)?
                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD);
                // Both counts come from the properties set by the caller, not from
                // DataRows.Rows.Count. For example, 50 rows of a 200-row transfer would send 50
                // and 200.
                xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORDSINMSG, RecordsInMessage.ToString());
                xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORDCOUNT, TotalRecords.ToString());
                // AppendIfNotFound is sent as "True" or "False" on the records element, so it
                // applies to every record in the message.
                xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_APPENDIFNOTFOUND, AppendIfNotFound.ToString());
                
                DataColumn dataColumn;
                int nColumnIndex;
                string sData;
                foreach (DataRow dataRow in DataRows.Rows)
                {
                    if (dataRow != null)
                    {
                        xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_RECORD);
                        // The raw line breaks only add whitespace between elements and carry no
                        // data.
                        xmlMsg.WriteRaw("\r\n");

                        // What are the fields that we are updating?
                        dataColumn = null;
                        // An update field whose name is not found in DataRows is left out.
                        nColumnIndex = 0;
                        sData = "";
                        
                        // When update fields are set, each record starts with a group of key
                        // values, placed ahead of the sync field values.
                        if(UpdateFields.Count > 0)
                        {
                            xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_UPDATEFIELDS);
                            foreach(string sFieldname in UpdateFields)
                            {
                                // A name with no matching column makes the indexer return null,
                                // and that name is skipped by the continue below.
                                dataColumn = DataRows.Columns[sFieldname];

                                if (dataColumn != null)
                                {
                                    // As in the field list, the stored index is preferred over the
                                    // ordinal. For example, a column with stored index 4 and
                                    // ordinal 2 is sent as 4.
                                    if (DataRows.Columns[dataColumn.ColumnName].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                                    {
                                        // make sure to transmit the column index since pocket version of the table may have different ordinals if there are new fields there
                                        nColumnIndex = (int)DataRows.Columns[dataColumn.ColumnName].ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX];
                                    }
                                    else
                                    {
                                        nColumnIndex = DataRows.Columns[dataColumn.ColumnName].Ordinal;
                                    }     
                                }
                                else
                                {
                                    continue;
                                }

                                if(nColumnIndex >= 0)
                                {
                                    // Values of any type are sent as their text; DBNull gives an
                                    // empty element.
                                    sData = Convert.ToString(dataRow[dataColumn]);
                                }
                    
                                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);
                                // Key values carry the same kind of index as the field list, so
                                // the receiver can match them to fields by number.
                                xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_INDEX, nColumnIndex.ToString());
                                xmlMsg.WriteString(sData);                                    
                                xmlMsg.WriteEndElement(); // end of field element
                            }
                            xmlMsg.WriteEndElement(); //end of update fields
                            
                        }

                        // Sync field values follow in SyncFields order. A blob column whose data
                        // cannot be found writes no element for this record.
                        foreach(DataColumn syncField in SyncFields)
                        {
                            // what is the field value?
                            sData = "";

                            // by default we'll use the same field ordinal as the source datatable
                            nColumnIndex = -1;
                            // The column is found by name again, and its index is chosen with the
                            // same stored-index-first rule.
                            dataColumn = DataRows.Columns[syncField.ColumnName];

                            if (dataColumn != null)
                            {
                                // this is a PPC-created datatable where the field's indexes are stored in the 
                                // extended props
                                if (DataRows.Columns[syncField.ColumnName].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                                {
                                    // make sure to transmit the column index since pocket version of the table may have different ordinals if there are new fields there
                                    nColumnIndex = (int)DataRows.Columns[syncField.ColumnName].ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX];
                                }
                                else
                                {
                                    nColumnIndex = dataColumn.Ordinal;
                                }
                            }

                            // some data!
                            eMIROLIX_ColExtendedProps_TPDataTypes eDataType = 0;
                            // A column without a stored data type keeps the value 0 and goes down
                            // the plain-text path.
                            if (dataColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE))
                            {
                                eDataType = (eMIROLIX_ColExtendedProps_TPDataTypes)dataColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE];
                            }
                            // Image and Signature columns go through the blob path as base64 or raw
                            // string; every other type is written as plain text.
                            if ((eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Image) ||
                                (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Signature))
                            {
                                // The blob helper writes its own field element, using the stored
                                // field index and a type attribute.
                                _addBlobToMessage(xmlMsg, dataRow, dataColumn);
                            }
                            else
                            {
                                // normal data, of any type, as its text...
                                sData = Convert.ToString(dataRow[dataColumn]);

                                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);
                                xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_INDEX, nColumnIndex.ToString());

                                // If the writer rejects the text, for example because of
                                // characters it cannot write, the literal "bad data" is sent and
                                // the record continues.
                                try
                                {
                                    xmlMsg.WriteString(sData);
                                }
                                catch
                                {
                                    // some fields can't ever be written properly
                                    xmlMsg.WriteString("bad data");
                                }

                                xmlMsg.WriteEndElement(); // end of field element
                            }
                            xmlMsg.WriteRaw("\r\n");
                            
                        }


                        xmlMsg.WriteEndElement(); // end of <rec>
                        xmlMsg.WriteRaw("\r\n");

                    }
                }
                xmlMsg.WriteEndElement(); // end of records
                xmlMsg.WriteRaw("\r\n");

                // The fields and records elements are both nested inside the options element, so
                // it closes only here, after the records.
                xmlMsg.WriteEndElement(); // end of options

                // end of md tag
                xmlMsg.WriteEndElement(); 

                _writeMsgSuffixAndClose(xmlMsg);

                // The base createMessage runs only after the whole body and suffix have been
                // written without an exception.
                base.createMessage();

                bComplete = true;
            }
            catch(Exception ex)
            {
                bComplete = false;
                writeExceptionToLog(ex);
            }
            return bComplete;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlMsg"></param>
        /// <param name="dataRow"></param>
        /// <param name="dataColumn"></param>
        private void _addBlobToMessage(XmlWriter xmlMsg, DataRow dataRow, DataColumn dataColumn)
        {
            // Any null argument returns without writing anything, so the record simply has no
            // element for this column.
            if (xmlMsg == null)
            {
                return;
            }
            if (dataRow == null)
            {
                return;
            }
            if(dataColumn == null)
            {
                return;
            }

            bool bIsBase64Encoded = false;
            byte[] data = null;
            string sData = null;
            int nBytesRead = 0;
            int nFieldIndex = -1;
            try
            {
                // some data!
                eMIROLIX_ColExtendedProps_ODBCDataTypes eNativeDataType = 0;
                // Only a column whose stored ODBC type is Binary is read from the row itself. A
                // missing or different type means the row holds a file name under BinaryDataPath.
                if (dataColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_ODBCDATATYPE))
                {
                    eNativeDataType = (eMIROLIX_ColExtendedProps_ODBCDataTypes)dataColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_ODBCDATATYPE];
                }
                bIsBase64Encoded = (eNativeDataType == eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary);
                eMIROLIX_ColExtendedProps_TPDataTypes eDataType = 0;
                if (dataColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE))
                {
                    eDataType = (eMIROLIX_ColExtendedProps_TPDataTypes)dataColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE];
                }
                if (dataColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX))
                {
                    // Unlike plain fields there is no ordinal fallback here, so a blob column
                    // without a stored index is sent with -1.
                    nFieldIndex = (int)dataColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX];
                }
                // The type is checked again here, so a call for any other column type writes
                // nothing.
                if ((eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Image) ||
                    (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Signature))
                {
                    if (true == bIsBase64Encoded)
                    {
                        // is a true byte array from SQL
                        data = dataRow[dataColumn.ColumnName] as byte[];

                        if (data == null)
                        {
                            // try a string - file upload perhaps
                            sData = dataRow[dataColumn.ColumnName] as string;
                        }
                        else
                        {
                            // The whole array is sent, so the byte count is set to its full
                            // length.
                            nBytesRead = data.Length;
                        }
                    }
                    else
                    {
                        // pocketpc data under the user options directory
                        FileStream file = null;
                        // The row value is appended to BinaryDataPath as a relative file name. A
                        // DBNull value appends nothing and leaves just the directory, for which
                        // File.Exists returns false, so no element is written.
                        string sFilename = BinaryDataPath + dataRow[dataColumn.ColumnName];
                        if (File.Exists(sFilename))
                        {
                            try
                            {
                                file = new FileStream(sFilename, FileMode.Open, FileAccess.Read);
                                int bytesRead;

                                int nFileLength = (int)file.Length;
                                data = new byte[nFileLength];
                                // Read can return fewer bytes than requested, so the loop keeps
                                // filling from offset nBytesRead until Read returns 0. For
                                // example, a 10000-byte file read in chunks of 4096, 4096 and 1808
                                // ends with nBytesRead at 10000.
                                while ((bytesRead = file.Read(data, nBytesRead, nFileLength - nBytesRead)) > 0)
                                {
                                    nBytesRead += bytesRead;
                                }
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                            finally
                            {
                                if (file != null)
                                {
                                    // The file is closed in finally, so it is released both after
                                    // a full read and after a failed one.
                                    file.Close();
                                }
                            }
                        }
                    }

                    // Byte data is preferred; string data is used only when no bytes were found.
                    if (data != null)
                    {
                        xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);
                        xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_INDEX, nFieldIndex.ToString());
                        // signal the data type for the TP side
                        if (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Image)
                        {
                            // The type attribute is the enum's number, and _processRecordsElement
                            // on the receiving side turns it back into the enum with int.Parse.
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Image.GetHashCode().ToString());
                        }
                        else
                        {
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Signature.GetHashCode().ToString());
                        }
                        // Only the first nBytesRead bytes are base64-encoded, which for a file is
                        // the count the read loop actually filled.
                        xmlMsg.WriteBase64(data, 0, nBytesRead);
                        xmlMsg.WriteEndElement(); // end of field element
                    }
                    else if (sData != null)
                    {
                        // try a string...
                        xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);
                        xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_INDEX, nFieldIndex.ToString());
                        // signal the data type for the TP side
                        if (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Image)
                        {
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Image.GetHashCode().ToString());
                        }
                        else
                        {
                            xmlMsg.WriteAttributeString(TPC_Constants.DATARECORDS_RECORD_FIELD_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Signature.GetHashCode().ToString());
                        }
                        // String content is written as-is, without base64 encoding, under the same
                        // field and type attributes.
                        xmlMsg.WriteString(sData);
                        xmlMsg.WriteEndElement(); // end of field element
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions, including file errors rethrown above, are logged and swallowed here.
                // createMessage therefore carries on with the next field.
                EventLogger.logException(ex);
            }
        }



        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool processMessage()
        {
            bool bCompleted = false;
            try
            {
                if (TPSyncClient != null)
                {
                    // The expected message is cleared before the message is parsed.
                    TPSyncClient.NextExpectedMessage = null;
                }

                
                // process the xml portion of the message
                while (XMLReader.Read())
                {
                    XmlNodeType nType = XMLReader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {                        
                        if (XMLReader.Name.Equals(TPC_Constants.DATARECORDS_DATATABLETYPE))
                        {
                            XMLReader.ReadString();
                        }
                        else if (XMLReader.Name.Equals(TPC_Constants.DATARECORDS_SESSIONINDEX))
                        {
                            XMLReader.ReadString();
                        }
                        else if (XMLReader.Name.Equals(TPC_Constants.DATARECORDS_DROPDOWN_FIELD_INDEX))
                        {
                            XMLReader.ReadString();
                        }
                        else if (XMLReader.Name.Equals(TPC_Constants.DATARECORDS_FIELDS))
                        {
                            // The fields element has to come first, because it creates the columns
                            // that the record rows are sized to.
                            _processFieldsElement(XMLReader);
                        }
                        else if (XMLReader.Name.Equals(TPC_Constants.DATARECORDS_RECORD))
                        {
                            // Each records element adds its rows to the same DataRows table, after
                            // any rows that are already there.
                            _processRecordsElement(XMLReader);
                        }
                    }
                }
                bCompleted = true;
            }
            catch(Exception ex)
            {
                bCompleted = false;
                writeExceptionToLog(ex);
            }
            // log this message
            writeToErrorLog(getRawMessageAsString(), eMIROLIX_SSLoggingLevel.INCOMING_SCRIPT);
            return bCompleted;
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlFields"></param>
        private bool _processFieldsElement(XmlTextReader xmlFields)
        {
            bool bCompleted = false;
            try
            {
                if (xmlFields == null)
                {
                    return false;
                }
                // The reader must be positioned on the fields element itself; otherwise nothing is
                // added.
                if (xmlFields.Name.Equals(TPC_Constants.DATARECORDS_FIELDS) == false)
                {
                    return false;
                }

                string sFieldName;
                bool bFound;

                // we'll build the datatable with the messages' fieldnames
                bFound = xmlFields.ReadToFollowing(TPC_Constants.DATARECORDS_FIELD_NAME);
                while (bFound)
                {
                    if (bFound == false)
                    {
                        break;
                    }

                    sFieldName = xmlFields.ReadString();
                    DataRows.Columns.Add(sFieldName);

                    // ReadToNextSibling stays inside the fields element and returns false after
                    // its last field name.
                    bFound = xmlFields.ReadToNextSibling(TPC_Constants.DATARECORDS_FIELD_NAME);
                }

                bCompleted = true;
            }
            catch(Exception ex)
            {
                bCompleted = false;
                writeExceptionToLog(ex);
            }
            return bCompleted;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlRecords"></param>
        private bool _processRecordsElement(XmlTextReader xmlRecords)
        {
            bool bCompleted = false;
            try
            {
                if (xmlRecords == null)
                {
                    return false;
                }
                if (xmlRecords.Name.Equals(TPC_Constants.DATARECORDS_RECORD) == false)
                {
                    return false;
                }
                // Convert.ToInt32 returns 0 for a missing (null) attribute. Only text that is not
                // a number falls back to -1.
                string sRecordsInMsg = xmlRecords.GetAttribute(TPC_Constants.DATARECORDS_RECORDSINMSG);
                try
                {
                    RecordsInMessage = Convert.ToInt32(sRecordsInMsg);
                }
                catch
                {
                    RecordsInMessage = -1;
                }

                // we'll build the datatable with the messages' records
                bool bFound = xmlRecords.ReadToFollowing(TPC_Constants.DATARECORDS_RECORD_RECORD);
                object[] rowObjs = null;

                
                while (bFound)
                {
                    if (bFound == false)
                    {
                        break;
                    }

                    // create a new record
                    rowObjs = new object[DataRows.Columns.Count];
                    
                    // loop and add up all of the fields for this record
                    bool bFoundField = xmlRecords.ReadToFollowing(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);

                    // Values fill the row array from index 0 in document order. The index
                    // attribute is not read, so position alone decides the column; for example,
                    // the third field element goes into column 2.
                    string sData = "";
                    int nDataType = 0;
                    int nIndex = 0;
                    bool bSkip;
                    while (bFoundField)
                    {
                        if (bFoundField == false)
                        {
                            break;
                        }

                        bSkip = false;                        

                        // Any element that is not a field element ends the loop for this record.
                        if (xmlRecords.Name.Equals(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD))
                        {
                            // try to find out if there is an attribute to this message field indicating
                            // it is xml serialized data perhaps
                            string sDataType = null;
                            eMIROLIX_ColExtendedProps_TPDataTypes eDataType = 0;
                            // The type attribute is read only when the element has attributes, so
                            // a plain text field keeps sDataType null.
                            if (xmlRecords.AttributeCount > 0)
                            {
                                sDataType = xmlRecords.GetAttribute(TPC_Constants.DATARECORDS_RECORD_FIELD_DATATYPE);
                            }
                            // This Read moves onto the field's content, which decides the branch
                            // below: text or CDATA, or no content at all.
                            xmlRecords.Read();
                            // A typed field holding CDATA or text (base64) keeps that text as the
                            // value.
                            if (((xmlRecords.NodeType == XmlNodeType.CDATA) || (xmlRecords.NodeType == XmlNodeType.Text)) &&
                                (sDataType != null))
                            {
                                // int.Parse throws on a type attribute that is not a number. That
                                // exception is caught at the end of the method, so the whole
                                // records element fails.
                                nDataType = int.Parse(sDataType);
                                eDataType = (eMIROLIX_ColExtendedProps_TPDataTypes)nDataType;

                                rowObjs[nIndex] = xmlRecords.Value;
                                
                                // ReadString consumes the rest of the text, so the sibling search
                                // starts after this field.
                                xmlRecords.ReadString();
                            }
                            else if (sDataType != null)
                            {
                                // A typed field without content is counted but left null in the
                                // row. bSkip stops the sibling read, so the next loop pass looks
                                // at whatever node the reader is now on.
                                nDataType = int.Parse(sDataType);
                                eDataType = (eMIROLIX_ColExtendedProps_TPDataTypes)nDataType;

                                bSkip = true;
                            }
                            else
                            {
                                // this is normal string data
                                sData = xmlRecords.ReadString();
                                rowObjs[nIndex] = sData;
                            }

                            // Each column's data type is recorded only once, from the first record
                            // that fills it, and later records never change it. An untyped field
                            // marks its column as Text.
                            if (eDataType == 0)
                            {
                                // standard string value
                                if (DataRows.Columns[nIndex].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE) == false)
                                {
                                    DataRows.Columns[nIndex].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Text);
                                }
                            }
                            else if (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Signature)
                            {
                                if (DataRows.Columns[nIndex].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE) == false)
                                {
                                    DataRows.Columns[nIndex].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Signature);
                                }
                            }                            
                            else if (eDataType == eMIROLIX_ColExtendedProps_TPDataTypes.Image)
                            {
                                if (DataRows.Columns[nIndex].ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE) == false)
                                {
                                    DataRows.Columns[nIndex].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Image);
                                }
                            }
                        }
                        else
                        {
                            bFoundField = false;
                        }

                        if (bFoundField)
                        {
                            // The position advances for every field element, including typed
                            // fields that had no content.
                            nIndex++;
                            if (bSkip == false)
                            {
                                bFoundField = xmlRecords.ReadToNextSibling(TPC_Constants.DATARECORDS_RECORD_RECORD_FIELD);
                            }
                        }
                    }
                    

                    if (rowObjs != null)
                    {
                        // Slots that were never filled stay null, and Rows.Add stores the column
                        // default for them, which is DBNull for these string columns.
                        DataRows.Rows.Add(rowObjs);
                    }

                    // This searches forward for the next record element in the document.
                    bFound = xmlRecords.ReadToFollowing(TPC_Constants.DATARECORDS_RECORD_RECORD);
                }

                bCompleted = true;
            }
            catch(Exception ex)
            {
                bCompleted = false;
                writeExceptionToLog(ex);
            }
            return bCompleted;
        }
        #endregion Methods
        #endregion
    }


}
