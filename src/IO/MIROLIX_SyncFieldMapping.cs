using System;
using System.Data;
using System.Xml;
using MIROLIX.Helpers;
using System.ComponentModel;

namespace MIROLIX.IO
{
    /// <summary>
    /// This class defines a field mapping for processing. A DataSet_Source and DataSet_Dest are 
    /// the columns in the source and destination DataSet. A DataSet_DestFieldAction values defines
    /// how to handle a that destination field on an update.
    /// </summary>
    public class MIROLIX_SyncFieldMapping : INotifyPropertyChanged
    {
        #region Xml Constants

        private const string XML_ELE_MAPPING = "mapping";
        private const string XML_ELE_MAPSOURCE = "source";
        private const string XML_ELE_MAPDESTINATION = "destination";
        private const string XML_ATTRIB_INDEX = "index";

        #endregion

        #region Private Members

        private MIROLIX_SyncProcess m_pParentSyncProcess = null;
        private DataColumn m_pDestField = null;
        private DataColumn m_pSourceField = null;
        private eMIROLIX_DestinationFieldAction m_eDestAction = eMIROLIX_DestinationFieldAction.Overwrite;
        private int m_nIndex = 0;
        #endregion

        #region Constructor

        /// <summary>
        /// The parent sync process is left null here, so fromXml on an instance built this way
        /// always returns false; only the parent constructor lets it resolve columns.
        /// </summary>
        public MIROLIX_SyncFieldMapping(DataColumn pSource, DataColumn pDest)
        {
            this.SourceField = pSource;
            this.DestField = pDest;
        }

        public MIROLIX_SyncFieldMapping(int nIndex, DataColumn pSource, DataColumn pDest)
        {
            this.SourceField = pSource;
            this.DestField = pDest;
            this.Index = nIndex;
        }

        /// <summary>
        /// This is the only constructor that sets the parent, which fromXml needs to look up
        /// columns in the source and destination DataSets.
        /// </summary>
        public MIROLIX_SyncFieldMapping(MIROLIX_SyncProcess pParentSyncProcess)
        {
            m_pParentSyncProcess = pParentSyncProcess;
        }

        public MIROLIX_SyncFieldMapping()
        {
        }

        #endregion

        #region Change Events

        /// <summary>
        /// The PropertyChanged event handler adds and removes PropertyChanged 
        /// event handlers on the current instance of INotifyPropertyChanged 
        /// interface when comp assigns a handler to or removes a handler from 
        /// the PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;//	Method used to fire the Property Changed event when ever a property changes on the current instance

        /// <summary>
        /// FirePropertyChanged gets the delegate objects for the PropertyChanged 
        /// event and the PropertyChangedEventHandler delegate type, if not null, 
        /// will call all subscribers in the order that they were added to the invocation 
        /// list.
        /// </summary>
        public void FirePropertyChanged(string sPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                // Exceptions thrown by subscribers are swallowed, so a failing handler never stops
                // the property setter that raised the event.
                try
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Public Properites

        public DataColumn SourceField
        {
            get
            {
                return m_pSourceField;
            }

            set
            {
                if(value != m_pSourceField)
                {
                    m_pSourceField = value;
                    FirePropertyChanged("SourceField");
                }
            }
        }

        public DataColumn DestField
        {
            
            get
            {
                return m_pDestField;
            }

            set
            {
                if(value != m_pDestField)
                {
                    m_pDestField = value;
                    FirePropertyChanged("DestField");
                }
            }
        }

        public eMIROLIX_DestinationFieldAction DestFieldAction
        {
            get
            {
                return m_eDestAction;
            }

            set
            {
                if(value != m_eDestAction)
                {
                    m_eDestAction = value;
                    FirePropertyChanged("DestFieldAction");
                }
            }
        }

        /// <summary>
        /// Unknown enum values fall back to "Overwrite", matching the field's default action.
        /// </summary>
        public string DestFieldActionAsString
        {
            get
            {
                string s = "";

                switch (this.DestFieldAction)
                {
                    case eMIROLIX_DestinationFieldAction.Overwrite:
                        s = "Overwrite";
                        break;

                    case eMIROLIX_DestinationFieldAction.Sum:
                        s = "Sum";
                        break;

                    case eMIROLIX_DestinationFieldAction.Subtract:
                        s = "Subtract";
                        break;

                    case eMIROLIX_DestinationFieldAction.DoNothing:
                        s = "Do nothing";
                        break;

                    default:
                        s = "Overwrite";
                        break;
                }
                return s;
            }
        }
        
        public int Index
        {
            get
            {
                return m_nIndex;
            }
            set
            {
                if(value != m_nIndex)
                {
                    m_nIndex = value;
                    FirePropertyChanged("Index");
                }
            }
        }

        #endregion

        #region To XML

        public void toXml(XmlWriter pXmlDest)
        {
            // A mapping missing either column writes nothing, so it is silently dropped from the
            // saved XML rather than written half-complete.
            if (this.SourceField == null || this.DestField == null)
                return;

            pXmlDest.WriteStartElement(XML_ELE_MAPPING);
            pXmlDest.WriteAttributeString(XML_ATTRIB_INDEX, m_nIndex.ToString());

            pXmlDest.WriteStartElement(XML_ELE_MAPSOURCE);
            pXmlDest.WriteAttributeString("columnname", this.SourceField.ColumnName);
            // The ordinal is saved alongside the name so fromXml can still find the column by
            // position if the name no longer matches.
            pXmlDest.WriteAttributeString("columnordinal", this.SourceField.Ordinal.ToString());
            pXmlDest.WriteEndElement();

            pXmlDest.WriteStartElement(XML_ELE_MAPDESTINATION);
            pXmlDest.WriteAttributeString("columnname", this.DestField.ColumnName);
            pXmlDest.WriteAttributeString("columnordinal", this.DestField.Ordinal.ToString());
            // The action is stored as its integer value, so for example Sum is written as its
            // numeric value, not its name.
            pXmlDest.WriteAttributeString("destfieldaction", ((int)this.DestFieldAction).ToString());
            pXmlDest.WriteEndElement();

            pXmlDest.WriteEndElement();
        }

        #endregion

        #region From XML

        public bool fromXml(XmlNode xmlMap)
        {
            bool bRetVal = false;
            bool bFoundSrcColumn = false;
            bool bFoundDestColumn = false;

            try
            {
                // Make sure on the parent have a valid value.

                if (m_pParentSyncProcess == null)
                    return bRetVal;

                // Get index 

                m_nIndex = MIROLIX_XmlHelper.AttributeAsInt(xmlMap, XML_ATTRIB_INDEX, 0);

                // These are reused for both child elements; each branch reassigns them before use,
                // so nothing carries over from the source node to the destination node.
                string sColumnName;
                int nColumnOrdinal;

                foreach (XmlNode pNode in xmlMap.ChildNodes)
                {
                    // Get mapping source.

                    if (pNode.Name.Equals(XML_ELE_MAPSOURCE))
                    {
                        // Get source column name and ordinal. 

                        sColumnName = MIROLIX_XmlHelper.AttributeAsString(pNode, "columnname", "");
                        nColumnOrdinal = MIROLIX_XmlHelper.AttributeAsInt(pNode, "columnordinal", -1);

                        // Get the source column

                        if (m_pParentSyncProcess != null && m_pParentSyncProcess.DataSet_Source != null)
                        { 
                            // A name lookup is tried first; the ordinal is only a fallback when no
                            // column of that name exists.
                            SourceField = m_pParentSyncProcess.DataSet_Source.getColumnByDataColumnName(sColumnName);
                            
                            if (SourceField == null)
                            {
                                // A missing ordinal attribute defaults to -1, which fails this
                                // range check, so the column stays null and the source counts as
                                // not found.
                                if (nColumnOrdinal >= 0 && nColumnOrdinal < m_pParentSyncProcess.DataSet_Source.Columns.Count)
                                {
                                    SourceField = m_pParentSyncProcess.DataSet_Source.Columns[nColumnOrdinal];
                                    bFoundSrcColumn = true;
                                }
                            }
                            else
                            {
                                bFoundSrcColumn = true;
                            }

                        }
                    }

                    // Get mapping destination

                    else if (pNode.Name.Equals(XML_ELE_MAPDESTINATION))
                    {
                        // Get destination column name and ordinal.

                        sColumnName = MIROLIX_XmlHelper.AttributeAsString(pNode, "columnname", "");
                        // The action is assigned straight to the field, bypassing the property, so
                        // no PropertyChanged event is raised for it during loading.
                        this.m_eDestAction = (eMIROLIX_DestinationFieldAction)MIROLIX_XmlHelper.AttributeAsEnum(pNode, "destfieldaction", typeof(eMIROLIX_DestinationFieldAction), eMIROLIX_DestinationFieldAction.Overwrite);
                        nColumnOrdinal = MIROLIX_XmlHelper.AttributeAsInt(pNode, "columnordinal", -1);

                        // Get the destination column

                        if (m_pParentSyncProcess != null && m_pParentSyncProcess.DataSet_Dest != null)
                        { 
                            DestField = m_pParentSyncProcess.DataSet_Dest.getColumnByDataColumnName(sColumnName);
                            
                            if (DestField == null)
                            {
                                if (nColumnOrdinal >= 0 && nColumnOrdinal < m_pParentSyncProcess.DataSet_Dest.Columns.Count)
                                {
                                    DestField = m_pParentSyncProcess.DataSet_Dest.Columns[nColumnOrdinal];
                                    bFoundDestColumn = true;
                                }
                            }
                            else
                            {
                                bFoundDestColumn = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception ends the load with whatever was found so far; the return below
                // still decides from the found flags, not from this value.
                bRetVal = false;
            }

            // If destination column is found but source column null then destination column is not found.

            return (bFoundDestColumn && bFoundSrcColumn);
        }

        #endregion
    }
}
