/*
 * Builds and reads the begin-sync-request message: an XML body under an md element holding the
 * cradle flag, the profile and process ids, a process count, and optional lists of filters, row
 * limits, field overrides and sort orders. createMessage writes each list only when it has
 * entries. It uses attribute names and enum text that processMessage reads back with Enum.Parse.
 * processMessage walks the whole document with one reader and branches on element names to fill
 * the same fields and lists. Most single-value parse failures fall back to defaults, but any
 * reader exception ends parsing and returns false.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using MIROLIX.Helpers;
using MIROLIX.Data;
using MIROLIX.IO;

#endregion

namespace MIROLIX.TracerPlus.IO 
{
	/// <summary>
	/// Summary description for TPC_Msg_SyncRequest.
	/// </summary>
	public class TPC_Msg_SyncRequest : TPC_Msg_Base
	{
        #region Private Data Members
        /// <summary>
        /// Sent as iscradled. processMessage leaves it unchanged when the incoming text is neither
        /// 0, 1 nor a Boolean string.
        /// </summary>
        private bool m_bIsCradled = false;

        /// <summary>
        /// -1 means no profile or process was given. The parser also falls back to -1 when a value
        /// is missing or bad.
        /// </summary>
        private int m_nProfileID = -1;
        private int m_nProcessID = -1;
        /// <summary>
        /// Written as proc_cnt. It starts at zero and changes here only through the ProcessCount
        /// setter.
        /// </summary>
        private int m_nProcessCount = 0;
        /// <summary>
        /// Defaults to AND, but a filters element with a missing or bad flt_type switches it to OR.
        /// </summary>
        private eMIROLIX_DataSetFilterType m_eFilterType = eMIROLIX_DataSetFilterType.AND;

        /// <summary>
        /// All four lists start null and are created by their getters on first access. The getters
        /// therefore never return null, and createMessage skips any list that is still empty.
        /// </summary>
        private List<MIROLIX_SyncProcessFilter> m_pSyncFilters = null;
        private List<MIROLIX_SyncProcessLimit> m_pSyncLimits = null;
        private List<MIROLIX_SyncProcessSortBy> m_pSyncSortBys = null;
        private List<MIROLIX_SyncOverrideField> m_pSyncFieldOverrides = null;
        #endregion

		#region Class Constructors and Destructors
		/// <summary>
		/// pOwner goes to the base class unchanged, and the message is fixed as a System-type
		/// BeginSyncRequest.
		/// </summary>
		public TPC_Msg_SyncRequest(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
			MessageType = eTPC_MsgType.System;
			MessageID = eTPC_MsgID.BeginSyncRequest;
		}
		#endregion

		#region Public Properties

        public bool IsCradled
        {
            get
            {
                return m_bIsCradled;
            }
            set
            {
                m_bIsCradled = value;
            }
        }
        public int ProfileID
        {
            get
            {
                return m_nProfileID;
            }
            set
            {
                m_nProfileID = value;
            }
        }
        public int ProcessID
        {
            get
            {
                return m_nProcessID;
            }
            set
            {
                m_nProcessID = value;
            }
        }
        public int ProcessCount
        {
            get
            {
                return m_nProcessCount;
            }
            set
            {
                m_nProcessCount = value;
            }
        }
        /// <summary>
        /// There is no setter, so the only code here that changes the filter type is
        /// processMessage, from flt_type.
        /// </summary>
        public eMIROLIX_DataSetFilterType FilterType
        {
            get
            {
                return m_eFilterType;
            }
        }
        public List<MIROLIX_SyncProcessFilter> SyncFilters
        {
            get
            {
                if (m_pSyncFilters == null)
                {
                    m_pSyncFilters = new List<MIROLIX_SyncProcessFilter>();
                }
                return m_pSyncFilters;
            }
        }
        public List<MIROLIX_SyncProcessLimit> SyncLimits
        {
            get
            {
                if (m_pSyncLimits == null)
                {
                    m_pSyncLimits = new List<MIROLIX_SyncProcessLimit>();
                }
                return m_pSyncLimits;
            }
        }
        /// <summary>
        /// Assigning null is allowed, because the next get replaces it with a new empty list. An
        /// assigned list is shared, not copied, so the Clear in processMessage on fld_ovrds also
        /// empties the caller's list.
        /// </summary>
        public List<MIROLIX_SyncOverrideField> SyncFieldOverrides
        {
            get
            {
                if (m_pSyncFieldOverrides == null)
                {
                    m_pSyncFieldOverrides = new List<MIROLIX_SyncOverrideField>();
                }
                return m_pSyncFieldOverrides;
            }
            set
            {
                if (value != m_pSyncFieldOverrides)
                {
                    m_pSyncFieldOverrides = value;
                }
            }
        }
        public List<MIROLIX_SyncProcessSortBy> SyncSortBys
        {
            get
            {
                if (m_pSyncSortBys == null)
                {
                    m_pSyncSortBys = new List<MIROLIX_SyncProcessSortBy>();
                }
                return m_pSyncSortBys;
            }
        }
		#endregion

		#region Public Methods

        /// <summary>
        /// Writes the scalar fields, then each non-empty list of filters, limits, field overrides
        /// and sort orders in the layout that processMessage reads.
        /// </summary>
        public override bool createMessage()
        {
            bool bRetVal = false;

            try
            {
                // The writer from _openAndWriteMsgPrefix must be closed by _writeMsgSuffixAndClose
                // only after md has ended, so that md sits between the prefix and the suffix those
                // helpers write.
                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                // All fields go inside one md element. processMessage never checks for md and
                // finds the children by name alone.
                pXmlWriter.WriteStartElement("md");

                // IsCradled goes out as "1" or "0" through Boolean.GetHashCode. processMessage
                // also accepts "true" and "false".
                pXmlWriter.WriteElementString("iscradled", this.IsCradled.GetHashCode().ToString());
                // A ProfileID of -1 is written as "-1", and processMessage parses it back to -1.
                pXmlWriter.WriteElementString("prof_id", this.ProfileID.ToString());
                pXmlWriter.WriteElementString("proc_id", this.ProcessID.ToString());
                pXmlWriter.WriteElementString("proc_cnt", this.ProcessCount.ToString());

                // An empty list writes no container at all, and processMessage then leaves the
                // matching list untouched.
                if (this.SyncFilters.Count > 0)
                {
                    pXmlWriter.WriteStartElement("filters");
                    // flt_type holds the enum name from ToString, which is the text Enum.Parse
                    // expects back. One filter type covers the whole filter list.
                    pXmlWriter.WriteAttributeString("flt_type", this.FilterType.ToString());
                    foreach (MIROLIX_SyncProcessFilter pFilter in this.SyncFilters)
                    {
                        pXmlWriter.WriteStartElement("filter");
                        pXmlWriter.WriteAttributeString("prof_id", pFilter.ProfileId.ToString());
                        pXmlWriter.WriteAttributeString("proc_id", pFilter.ProcessId.ToString());
                        pXmlWriter.WriteAttributeString("flt_id", pFilter.FilterId.ToString());
                        pXmlWriter.WriteAttributeString("flt_op", pFilter.ComparisonOperator.ToString());
                        pXmlWriter.WriteAttributeString("f_idx", pFilter.FieldIndex.ToString());
                        // The filter value is written as the element's text, not as an attribute.
                        pXmlWriter.WriteString(pFilter.FilterValue);
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }
                if (this.SyncLimits.Count > 0)
                {
                    pXmlWriter.WriteStartElement("lms");
                    foreach (MIROLIX_SyncProcessLimit pLimit in this.SyncLimits)
                    {
                        pXmlWriter.WriteStartElement("lm");
                        pXmlWriter.WriteAttributeString("prof_id", pLimit.ProfileId.ToString());
                        pXmlWriter.WriteAttributeString("proc_id", pLimit.ProcessId.ToString());
                        // For example, profile 3, process 7 with StartRow 10 and Limit 50 becomes
                        // lm prof_id="3" proc_id="7" sr="10" rc="50", and the parser restores the
                        // same four values.
                        pXmlWriter.WriteAttributeString("sr", pLimit.StartRow.ToString());
                        pXmlWriter.WriteAttributeString("rc", pLimit.Limit.ToString());
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }
                if (this.SyncFieldOverrides.Count > 0)
                {
                    // One fld_ovrd for each override, holding its single field.
                    pXmlWriter.WriteStartElement("fld_ovrds");
                    foreach (MIROLIX_SyncOverrideField pOverride in this.SyncFieldOverrides)
                    {
                        pXmlWriter.WriteStartElement("fld_ovrd");
                        pXmlWriter.WriteAttributeString("prof_id", pOverride.SyncProfileId.ToString());
                        pXmlWriter.WriteAttributeString("proc_id", pOverride.SyncProcessId.ToString());
                        pXmlWriter.WriteStartElement("fn");
                        pXmlWriter.WriteAttributeString("f_idx", pOverride.SyncField.FieldIndex.ToString());
                        pXmlWriter.WriteString(pOverride.SyncField.Name);
                        pXmlWriter.WriteEndElement();
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }
                if (this.SyncSortBys.Count > 0)
                {
                    pXmlWriter.WriteStartElement("sbys");
                    foreach (MIROLIX_SyncProcessSortBy pSortBy in this.SyncSortBys)
                    {
                        pXmlWriter.WriteStartElement("sb");
                        pXmlWriter.WriteAttributeString("prof_id", pSortBy.ProfileId.ToString());
                        pXmlWriter.WriteAttributeString("proc_id", pSortBy.ProcessId.ToString());
                        pXmlWriter.WriteAttributeString("f_idx", pSortBy.FieldIndex.ToString());
                        // sbd holds the SortType enum name, which processMessage parses back with
                        // Enum.Parse.
                        pXmlWriter.WriteAttributeString("sbd", pSortBy.SortType.ToString());
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }

                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);
                // base.createMessage runs only after the suffix is written and the writer closed.
                // Its result is ignored, so success here depends only on reaching the next line
                // without an exception.
                base.createMessage();

                bRetVal = true;
            }
            catch(System.Exception e)
            {
                bRetVal = false;
                // Any exception, including one from the writer, is logged and reported as false
                // rather than passed on.
                writeExceptionToLog(e);
            }

            return bRetVal;
        }

		/// <summary>
		/// bRetVal becomes true once any recognised element other than a bad iscradled is handled,
		/// and it stays true. A document with none of these elements returns false. An exception
		/// also returns false, yet fields parsed before it keep their new values.
		/// </summary>
		public override bool processMessage()
		{
            bool bRetVal = false;

            try
            {
                if(this.TPSyncClient != null)
                {
                    // When a sync client is attached, its expected next message is cleared before
                    // any reading.
                    this.TPSyncClient.NextExpectedMessage = null;
                }

                // ReadElementString and the inner loops already leave the reader on the next node.
                // bNoRead skips one Read so that node is still checked and not jumped over.
                bool bNoRead = false;
                // The loop scans the whole document. Elements it does not recognise are stepped
                // past, so elements can come in any order.
                while(bNoRead || XMLReader.Read())
                {
                    bNoRead = false;
                    // Names are compared exactly and case-sensitively, so an element such as
                    // ISCRADLED is stepped past like any unknown one.
                    if(XMLReader.Name.Equals("iscradled"))
                    {
                        string sVal = XMLReader.ReadElementString("iscradled");
                        // ReadElementString has already moved to the next node, whatever the value.
                        bNoRead = true;
                        try
                        {
                            // An unrecognised value makes Convert.ToBoolean throw, and the empty
                            // catch leaves IsCradled as it was and bRetVal as it was.
                            if(sVal.Equals("0")) this.IsCradled = false;
                            else if(sVal.Equals("1")) this.IsCradled = true;
                            else
                            {
                                // Convert.ToBoolean accepts True or False in any letter case and
                                // ignores surrounding whitespace. Text such as yes throws.
                                this.IsCradled = Convert.ToBoolean(sVal);
                            }
                            bRetVal = true;
                        }
                        catch
                        {}
                    }
                    else if(XMLReader.Name.Equals("prof_id"))
                    {
                        try
                        {
                            string sVal = XMLReader.ReadElementString("prof_id");
                            // Convert.ToInt32 of an empty element throws and gives -1, while text
                            // such as 12 parses to 12.
                            this.ProfileID = Convert.ToInt32(sVal);
                        }
                        catch
                        {
                            // A missing or bad prof_id is stored as -1, but the element still
                            // counts toward success.
                            this.ProfileID = -1;
                        }
                        bRetVal = true;
                        bNoRead = true;
                    }
                    else if(XMLReader.Name.Equals("proc_id"))
                    {
                        try
                        {
                            string sVal = XMLReader.ReadElementString("proc_id");
                            this.ProcessID = Convert.ToInt32(sVal);
                        }
                        catch
                        {
                            // This follows the same fallback as prof_id, where -1 means no
                            // process.
                            this.ProcessID = -1;
                        }
                        bRetVal = true;
                        bNoRead = true;
                    }
                    else if(XMLReader.Name.Equals("filters"))
                    {
                        string sVal;
                        try
                        {
                            // flt_type is read while the reader is still on the filters element,
                            // because GetAttribute works only on the current element and
                            // ReadToDescendant then moves into the children.
                            string sFltType = XMLReader.GetAttribute("flt_type");
                            this.m_eFilterType = (eMIROLIX_DataSetFilterType)Enum.Parse(typeof(eMIROLIX_DataSetFilterType), sFltType);
                        }
                        catch
                        {
                            this.m_eFilterType = eMIROLIX_DataSetFilterType.OR;
                        }
                        // The inner break is never reached, since the loop condition already
                        // checks bNoRead. ReadToDescendant finds a filter only inside filters, so
                        // an empty filters element gives none.
                        for(bNoRead = XMLReader.ReadToDescendant("filter"); bNoRead; bNoRead = XMLReader.ReadToNextSibling("filter"))
                        {
                            if(!bNoRead) break;
                            // All attributes of a filter are read before ReadString, because
                            // ReadString moves the reader off the start tag where GetAttribute
                            // works.
                            string sProfID = XMLReader.GetAttribute("prof_id");
                            int nProfID = -1;
                            try
                            {
                                // Every attribute that is missing or not a number falls back to
                                // -1, or to Equal or Ascending for the enums, so a bad entry is
                                // kept with defaults instead of being dropped.
                                nProfID = int.Parse(sProfID);
                            }
                            catch(Exception)
                            {
                                nProfID = -1;
                            }

                            string sProcID = XMLReader.GetAttribute("proc_id");
                            int nProcID = -1;
                            try
                            {
                                nProcID = int.Parse(sProcID);
                            }
                            catch(Exception)
                            {
                                nProcID = -1;
                            }

                            string sFltID = XMLReader.GetAttribute("flt_id");
                            int nFltID = -1;
                            try
                            {
                                nFltID = int.Parse(sFltID);
                            }
                            catch(Exception)
                            {
                                nFltID = -1;
                            }

                            string sOper = XMLReader.GetAttribute("flt_op");
                            eMIROLIX_ComparisonOperator eOper = eMIROLIX_ComparisonOperator.Equal;
                            try
                            {
                                // Enum.Parse is case-sensitive here, so the name must match the
                                // enum member as ToString wrote it. A numeric string is also
                                // accepted as the underlying value.
                                eOper = (eMIROLIX_ComparisonOperator)Enum.Parse(typeof(eMIROLIX_ComparisonOperator), sOper);
                            }
                            catch(Exception)
                            {
                                eOper = eMIROLIX_ComparisonOperator.Equal;
                            }

                            string sIdx = XMLReader.GetAttribute("f_idx");
                            int nIdx = -1;
                            try
                            {
                                nIdx = int.Parse(sIdx);
                            }
                            catch(Exception)
                            {
                                nIdx = -1;
                            }

                            // ReadString takes the text content of the filter and moves the reader
                            // to the element's end tag, so ReadToNextSibling can reach the next
                            // filter.
                            sVal = XMLReader.ReadString();
                            MIROLIX_SyncProcessFilter pFilter = new MIROLIX_SyncProcessFilter();
                            pFilter.FilterValue = sVal;
                            pFilter.ProfileId = nProfID;
                            pFilter.ProcessId = nProcID;
                            pFilter.FilterId = nFltID;
                            pFilter.FieldIndex = nIdx;
                            pFilter.ComparisonOperator = eOper;

                            // Because filters are appended, two filters elements in one message
                            // give one combined list, and the later flt_type applies to all of it.
                            this.SyncFilters.Add(pFilter);
                        }
                        // Once ReadToNextSibling fails, the reader sits on the closing tag of the
                        // container. This Read moves past it before the outer loop runs again with
                        // bNoRead set.
                        XMLReader.Read();		// Clear that last node
                        bRetVal = true;
                        bNoRead = true;
                    }
                    else if(XMLReader.Name.Equals("lms"))
                    {
                        // sr is the start row and rc the row count. Either one becomes -1 when it
                        // is missing or bad.
                        for(bNoRead = XMLReader.ReadToDescendant("lm"); bNoRead; bNoRead = XMLReader.ReadToNextSibling("lm"))
                        {
                            if(!bNoRead) break;
                            string sProfID = XMLReader.GetAttribute("prof_id");
                            int nProfID = -1;
                            try
                            {
                                nProfID = int.Parse(sProfID);
                            }
                            catch(Exception)
                            {
                                nProfID = -1;
                            }

                            string sProcID = XMLReader.GetAttribute("proc_id");
                            int nProcID = -1;
                            try
                            {
                                nProcID = int.Parse(sProcID);
                            }
                            catch(Exception)
                            {
                                nProcID = -1;
                            }

                            string sStart = XMLReader.GetAttribute("sr");
                            int nStart = -1;
                            try
                            {
                                // For example, sr="abc" gives StartRow -1, while rc="0" is kept as
                                // 0.
                                nStart = int.Parse(sStart);
                            }
                            catch(Exception)
                            {
                                nStart = -1;
                            }
                            
                            string sCnt = XMLReader.GetAttribute("rc");
                            int nCnt = -1;
                            try
                            {
                                nCnt = int.Parse(sCnt);

                            }
                            catch(Exception)
                            {
                                nCnt = -1;
                            }
                            MIROLIX_SyncProcessLimit pLimit = new MIROLIX_SyncProcessLimit();
                            pLimit.ProfileId = nProfID;
                            pLimit.ProcessId = nProcID;
                            pLimit.StartRow = nStart;
                            pLimit.Limit = nCnt;

                            this.SyncLimits.Add(pLimit);
                        }
                        XMLReader.Read();		// Clear that last node
                        bRetVal = true;
                        bNoRead = true;
                    }
                    else if (XMLReader.Name.Equals("fld_ovrds"))
                    {
                        // Field overrides replace whatever was in the list before, while filters,
                        // limits and sort orders add to their lists.
                        this.SyncFieldOverrides.Clear();

                        bool bTmp = false;
                        string sVal = "";
                        // The fld_ovrd entries are walked with their own flag, bTmp, instead of
                        // bNoRead. bNoRead is set only once the whole container is done.
                        bTmp = XMLReader.ReadToDescendant("fld_ovrd");
                        for (; bTmp; bTmp = XMLReader.ReadToNextSibling("fld_ovrd"))
                        {
                            if (!bTmp) break;
                            // prof_id and proc_id are taken from the fld_ovrd element and copied
                            // into each override built from its fn children.
                            string sProfID = XMLReader.GetAttribute("prof_id");
                            int nProfID = -1;
                            try
                            {
                                nProfID = int.Parse(sProfID);
                            }
                            catch (Exception)
                            {
                                nProfID = -1;
                            }

                            string sProcID = XMLReader.GetAttribute("proc_id");
                            int nProcID = -1;
                            try
                            {
                                nProcID = int.Parse(sProcID);
                            }
                            catch (Exception)
                            {
                                nProcID = -1;
                            }

                            
                            // This uses the same bTmp as the outer loop, and the inner loop runs
                            // until bTmp is false. The outer loop condition then re-evaluates
                            // ReadToNextSibling from wherever the reader is.
                            bTmp = XMLReader.ReadToDescendant("fn");
                            for (; bTmp; bTmp = XMLReader.ReadToNextSibling("fn"))
                            {
                                // An fn with a missing or bad f_idx gets -1, like every other
                                // attribute.
                                int nIdx = -1;
                                // GetAttribute would return null anyway, so this check only skips
                                // the lookup when fn has no attributes. nIdx stays -1 in that
                                // case.
                                if (XMLReader.AttributeCount > 0)
                                {
                                    string sIdx = XMLReader.GetAttribute("f_idx");
                                    // int.TryParse writes 0 to nIdx when it fails, so the explicit
                                    // reset keeps the -1 rule. For example, f_idx="x" ends as -1,
                                    // not 0.
                                    if ((sIdx != null) && !int.TryParse(sIdx, out nIdx))
                                    {
                                        nIdx = -1;
                                    }
                                }
                                // ReadString gives the fn text as the field name, and an fn with
                                // no text gives an empty name.
                                sVal = XMLReader.ReadString();
                                MIROLIX_SyncOverrideField pOverride = new MIROLIX_SyncOverrideField();
                                pOverride.SyncProfileId = nProfID;
                                pOverride.SyncProcessId = nProcID;
                                // This assumes the SyncField of a new MIROLIX_SyncOverrideField is
                                // already created.
                                pOverride.SyncField.FieldIndex = nIdx;
                                pOverride.SyncField.Name = sVal;

                                // For example, a fld_ovrd with prof_id 2 and proc_id 5 holding an
                                // fn with f_idx 4 and text Qty adds one override with ids 2 and 5,
                                // FieldIndex 4 and Name Qty.
                                this.SyncFieldOverrides.Add(pOverride);
                            }
                        }
                        XMLReader.Read();		// Clear that last node
                        bRetVal = true;
                        bNoRead = true;
                    }
                    else if(XMLReader.Name.Equals("sbys"))
                    {
                        // Sort orders are kept in document order, which is the order createMessage
                        // writes them back in.
                        for(bNoRead = XMLReader.ReadToDescendant("sb"); bNoRead; bNoRead = XMLReader.ReadToNextSibling("sb"))
                        {
                            if(!bNoRead) break;
                            string sProfID = XMLReader.GetAttribute("prof_id");
                            int nProfID = -1;
                            try
                            {
                                nProfID = int.Parse(sProfID);
                            }
                            catch(Exception)
                            {
                                nProfID = -1;
                            }

                            string sProcID = XMLReader.GetAttribute("proc_id");
                            int nProcID = -1;
                            try
                            {
                                nProcID = int.Parse(sProcID);
                            }
                            catch(Exception)
                            {
                                nProcID = -1;
                            }

                            string sIdx = XMLReader.GetAttribute("f_idx");
                            int nIdx = -1;
                            try
                            {
                                nIdx = int.Parse(sIdx);
                            }
                            catch(Exception)
                            {
                                nIdx = -1;
                            }
                            
                            string sSortType = XMLReader.GetAttribute("sbd");
                            eMIROLIX_SortBy eSortType = eMIROLIX_SortBy.sbSortAscending;
                            try
                            {
                                // A missing or unknown sbd falls back to ascending. A name that
                                // matches another enum member is taken as it is.
                                eSortType = (eMIROLIX_SortBy)Enum.Parse(typeof(eMIROLIX_SortBy), sSortType);

                            }
                            catch(Exception)
                            {
                                eSortType = eMIROLIX_SortBy.sbSortAscending;
                            }
                            MIROLIX_SyncProcessSortBy pSortBy = new MIROLIX_SyncProcessSortBy();
                            pSortBy.ProfileId = nProfID;
                            pSortBy.ProcessId = nProcID;
                            pSortBy.FieldIndex = nIdx;
                            pSortBy.SortType = eSortType;

                            this.SyncSortBys.Add(pSortBy);
                        }
                        XMLReader.Read();		// Clear that last node
                        bRetVal = true;
                        bNoRead = true;
                    }
                }
            }
            catch(System.Exception e)
            {
                // An XmlException from malformed input also lands here and overrides the success
                // of any elements parsed before it.
                bRetVal = false;
                writeExceptionToLog(e);
            }

			return bRetVal;
		}

		#endregion
	}
}
