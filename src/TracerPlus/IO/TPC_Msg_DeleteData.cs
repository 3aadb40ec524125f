/*
 * Builds and parses the data message that asks the other side to delete rows from a table.
 * createMessage writes the table type, session index and dropdown field index into an options
 * element. When filters exist, it follows them with a filter group that carries the filter type as
 * an attribute and serialises each filter with toXml. processMessage reads those elements back in
 * the same order, falling back to Session and -1 when a value is missing or unreadable, and then
 * rebuilds the filters from the group's children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MIROLIX.Helpers;
using MIROLIX.Data;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_DeleteData : TPC_Msg_Base
    {
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_DeleteData(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            MessageType = eTPC_MsgType.Data; 
            MessageID = eTPC_MsgID.DeleteData;
        }

        #endregion
        #region Vars
        /// <summary>
        /// 
        /// </summary>
        private eTPC_TPDataTableType m_eTPDataTableType;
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
        private eMIROLIX_DataSetFilterType m_eFilterType;
        /// <summary>
        /// These filters are sent as the filter group, and processMessage appends received filters
        /// to this list.
        /// </summary>
        private List<MIROLIX_DataSetFilter> m_aDataFilters;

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
        public int SessionIndex
        {
            get { return m_nSessionIndex; }
            set { m_nSessionIndex = value; }
        }
        /// <summary>
        /// The nth DropDown field in the TP's fields for reference
        /// </summary>
        public int DropDownFieldIndex
        {
            get { return m_nDDFieldIndex; }
            set { m_nDDFieldIndex = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public eMIROLIX_DataSetFilterType FilterType
        {
            get
            {
                return m_eFilterType;
            }
            set
            {
                m_eFilterType = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public List<MIROLIX_DataSetFilter> DataFilters
        {
            get
            {
                // what are the needed fields for this given request???
                if (m_aDataFilters == null)
                {
                    // The list is created on first read, so DataFilters never returns null and
                    // only its count matters to createMessage.
                    m_aDataFilters = new List<MIROLIX_DataSetFilter>();
                }
                return m_aDataFilters;
            }
            set { m_aDataFilters = value; }
        }

        #endregion

        #region TPC_MsgBase Members


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool createMessage()
        {
            bool bComplete = false;
            try
            {
                XmlWriter xmlMsg = _openAndWriteMsgPrefix();

                // write our metadata section
                xmlMsg.WriteStartElement(TPC_Constants.MESSAGE_METATAG);

                // options section
                xmlMsg.WriteStartElement(TPC_Constants.DATARECORDS_OPTIONS);
                // first determine the TP-correct DataTable to modify
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_DATATABLETYPE, TPDataTableType.GetHashCode().ToString());
                // The session and dropdown indexes are sent as they are; both default to -1 when
                // never set.
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_SESSIONINDEX, SessionIndex.ToString());
                xmlMsg.WriteElementString(TPC_Constants.DATARECORDS_DROPDOWN_FIELD_INDEX, DropDownFieldIndex.ToString());

                // When there are no filters, the filter group is left out completely, and
                // processMessage then reads no filters.
                if ((DataFilters != null) && (DataFilters.Count > 0))
                {
                    xmlMsg.WriteStartElement(TPC_Constants.FILTER_FIELDS);
                    // The filter type is sent as its enum name, whereas the table type above is
                    // sent as a number. processMessage reads the name back through StringAsEnum.
                    xmlMsg.WriteAttributeString(TPC_Constants.FILTER_TYPE, m_eFilterType.ToString());

                    foreach (MIROLIX_DataSetFilter filter in DataFilters)
                    {
                        // Null entries in the list are skipped, so they produce no element.
                        if (filter != null)
                        {
                            filter.toXml(xmlMsg);
                        }
                    }
                    xmlMsg.WriteEndElement();
                }


                // The filter group is nested inside the options element, which closes only here.
                xmlMsg.WriteEndElement();


                // end of md tag
                xmlMsg.WriteEndElement();

                _writeMsgSuffixAndClose(xmlMsg);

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
        /// <returns></returns>
        public override bool processMessage()
        {
            bool bCompleted = false;
            try
            {
 
                if (TPSyncClient != null)
                {
                    // The expected message is cleared before the reader check, so it is cleared
                    // even when parsing does not run.
                    TPSyncClient.NextExpectedMessage = null;
                }

                if (XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[MIROLIX_SSMessage_System_DeleteData.ProcessMessage]", eMIROLIX_SSLoggingLevel.Error);
                    return false;
                }

                // The reads are chained to reach the table type element. If any one of them fails,
                // all option properties keep their current values.
                bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE);
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE_METATAG);
                }
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.DATARECORDS_OPTIONS);
                }
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.DATARECORDS_DATATABLETYPE);
                }
                if (bCompleted)
                {
                    string sDataTableType;
                    string sSessionIndex;
                    string sCodeSetTableIndex;
                    try
                    {
                        // The default is set before the read, so a thrown exception and a
                        // successful read both leave a defined value.
                        TPDataTableType = eTPC_TPDataTableType.Session; // default
                        // ReadElementString reads the text and moves past the end tag, leaving the
                        // reader on the next element. The session index read depends on that, so
                        // the three reads must stay in this order.
                        sDataTableType = XMLReader.ReadElementString(TPC_Constants.DATARECORDS_DATATABLETYPE);
                        // The cast accepts any integer, including one that matches no named table
                        // type.
                        TPDataTableType = (eTPC_TPDataTableType)Convert.ToInt32(sDataTableType);
                    }
                    catch
                    {
                        TPDataTableType = eTPC_TPDataTableType.Session;
                    }
                    try
                    {
                        sSessionIndex = XMLReader.ReadElementString(TPC_Constants.DATARECORDS_SESSIONINDEX);
                        // A missing or non-numeric session index sets -1, the same value as the
                        // field's default.
                        SessionIndex = Convert.ToInt32(sSessionIndex);
                    }
                    catch
                    {
                        SessionIndex = -1;
                    }
                    try
                    {
                        sCodeSetTableIndex = XMLReader.ReadElementString(TPC_Constants.DATARECORDS_DROPDOWN_FIELD_INDEX);
                        // The dropdown field index falls back to -1 in the same way.
                        DropDownFieldIndex = Convert.ToInt32(sCodeSetTableIndex);
                    }
                    catch
                    {
                        DropDownFieldIndex = -1;
                    }
                    // The row filters follow. The message carries no data set, so each filter
                    // keeps its field index and leaves its column to the receiver.
                    if (XMLReader.Name.Equals(TPC_Constants.FILTER_FIELDS))
                    {
                        // The reader now sits on the element after the dropdown index, and only a
                        // filter group there is read. The current FilterType is passed as the last
                        // argument of StringAsEnum.
                        FilterType = (eMIROLIX_DataSetFilterType)MIROLIX_GenHelper.StringAsEnum(XMLReader.GetAttribute(TPC_Constants.FILTER_TYPE), typeof(eMIROLIX_DataSetFilterType), FilterType);
                        XmlDocument xmlFilters = new XmlDocument();
                        // ReadOuterXml copies the whole group and its children into a separate
                        // document and moves the reader past it.
                        xmlFilters.LoadXml(XMLReader.ReadOuterXml());
                        // Each child node of the group becomes one filter, in document order, and
                        // is appended after any filters already in DataFilters.
                        foreach (XmlNode xmlFilter in xmlFilters.DocumentElement.ChildNodes)
                        {
                            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter(new MIROLIX_DataSet());
                            pFilter.fromXml(xmlFilter);
                            DataFilters.Add(pFilter);
                        }
                    }
                }

                // True is returned even when the option elements were not found; only an exception
                // outside the inner reads gives false.
                bCompleted = true;
            }
            catch(Exception ex)
            {
                bCompleted = false;
                writeExceptionToLog(ex);
            }
            return bCompleted;
        }

        #endregion
        #endregion
    }
}
