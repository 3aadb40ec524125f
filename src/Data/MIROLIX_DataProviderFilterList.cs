using System;
using System.Collections.Generic;
using MIROLIX.Helpers;
using TP_Connect.OEM;

namespace MIROLIX.Data
{
    /// <summary>
    /// Handles multiple DSNFilters 
    /// Example: In the serialized file import.xml
    /// 
    /// 
    ///     <dsnfilter type="ODBC" >  <!--each dsnfilter node has a type -->
    ///         <dsn name="Sample_Dsn_A" usesstoredprocs="true" usesviews="true"> <!-- filters by dsn name and uses flags -->
    ///             <dataset name="Reel Data" />    <!-- one or more dataset nodes -->
    ///             <dataset name="Transaction Data" />
    ///             <dataset name="Control Numbers" />
    ///         </dsn>
    ///         <dsn name="Sample_Dsn_B" usesstoredprocs="true" usesviews="true"> <!-- filters by dsn name and uses flags -->
    ///             <dataset name="Downloaded Check Data" /> <!-- one or more dataset nodes -->
    ///             <dataset name="Downloaded Check History" />
    ///             <dataset name="Transaction Data" />
    ///             <dataset name="Transaction Lines" />
    ///         </dsn>
    ///     </dsnfilter>
    /// </summary>
    public class MIROLIX_DataProviderFilterList
    {
        public const string XML_NODE_DSNFILTER = "dsnfilter";
        public const string XML_NODE_DSN = "dsn";
        const string XML_ATTRIB_TYPE = "type";
        public const string XML_ATTRIB_NAME = "name";
        
        private eMIROLIX_DataProviderType m_eProviderType = eMIROLIX_DataProviderType.Select;

        /// <summary>
        /// List of DSN Filters for the given ProviderType
        /// </summary>
        private List<MIROLIX_DSNFilter> m_aDSNFilters;
        public List<MIROLIX_DSNFilter> DSNFilters
        {
            get
            {
                if (m_aDSNFilters == null)
                {
                    m_aDSNFilters = new List<MIROLIX_DSNFilter>();
                }
                return m_aDSNFilters;
            }
        }

        /// <summary>
        /// Given ProviderType from the filter xml
        /// </summary>
        public eMIROLIX_DataProviderType ProviderType
        {
            get { return m_eProviderType; }
        }

        /// <summary>
        /// Overridable for future data provider types
        /// to override unique tag processing
        /// </summary>
        /// <param name="xmlFilter"></param>
        public virtual void fromXml(System.Xml.XmlNode xmlFilter)
        {
            try
            {
                if (xmlFilter == null)
                {
                    return;
                }

                // type attribute gives us the provider type
                m_eProviderType = MIROLIX_XmlHelper.AttributeAsMIROLIXEnum<eMIROLIX_DataProviderType>(xmlFilter, XML_ATTRIB_TYPE, typeof(eMIROLIX_DataProviderType), eMIROLIX_DataProviderType.Select);

                // iterate through dsn nodes
                MIROLIX_DSNFilter pDSNFilter;
                // Only direct children named "dsn" are read, compared without regard to case;
                // other nodes are ignored.
                foreach (System.Xml.XmlNode xNode in xmlFilter.ChildNodes)
                {
                    if (xNode.Name.Equals(XML_NODE_DSN, StringComparison.InvariantCultureIgnoreCase))
                    {
                        pDSNFilter = new MIROLIX_DSNFilter();
                        pDSNFilter.fromXml(xNode);
                        // Filters are appended and the list is not cleared, so calling fromXml
                        // twice keeps the filters from both reads.
                        DSNFilters.Add(pDSNFilter);
                    }
                }
            }
            catch (Exception){}
        }

        #region to  / fromXml methods
        public virtual void toXml(System.Xml.XmlTextWriter xmlWriter)
        {
            try
            {
                // Writes the same element and type attribute that fromXml reads, so a saved list
                // can be loaded again.
                xmlWriter.WriteStartElement(XML_NODE_DSNFILTER);
                xmlWriter.WriteAttributeString(XML_ATTRIB_TYPE, ProviderType.ToString());
                foreach (MIROLIX_DSNFilter pDsnFilter in DSNFilters)
                {
                    pDsnFilter.toXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
            catch (Exception){}
        }

        #endregion
    }

    /// <summary>
    /// For a given set of data sources we specify a filter list of datasets
    /// </summary>
    public class MIROLIX_DSNFilter
    {
        private const string XML_NODE_DATASET = "dataset";
        private const string XML_ATTRIB_USESSTOREDPROCS = "usesstoredprocs";
        private const string XML_ATTRIB_USESVIEWS = "usesviews";

        private List<string> m_aDataSetNames;
        private string m_sName;

        public string Name 
        {
            get { return m_sName; }
        }

        /// <summary>
        /// Both flags default to true, both here and when the attribute is missing in fromXml.
        /// </summary>
        bool m_bUsesStoredProcedures = true;
        public bool UsesStoredProcedures 
        { 
            get { return m_bUsesStoredProcedures; }
        }

        bool m_bUsesViews = true;
        public bool UsesViews
        {
            get { return m_bUsesViews; }
        }

        /// <summary>
        /// Lazy list of names of datasets ie. Reel Data .. Purchase Orders etc...
        /// </summary>
        public List<string> DataSetNames
        {
            get
            {
                if ( m_aDataSetNames == null )
                {
                    m_aDataSetNames = new List<string>();
                }
                return m_aDataSetNames;
            }
        }

        /// <summary>
        /// Overridable for future data provider types
        /// to override unique tag processing
        /// </summary>
        /// <param name="xmlFilter"></param>
        public virtual void fromXml(System.Xml.XmlNode xmlFilter)
        {
            try
            {
                if (xmlFilter == null)
                {
                    return;
                }

                // name attribute and flags of the dsn
                m_sName = MIROLIX_XmlHelper.AttributeAsString(xmlFilter, MIROLIX_DataProviderFilterList.XML_ATTRIB_NAME, "");
                m_bUsesStoredProcedures = MIROLIX_XmlHelper.AttributeAsBool(xmlFilter, XML_ATTRIB_USESSTOREDPROCS, true);
                m_bUsesViews = MIROLIX_XmlHelper.AttributeAsBool(xmlFilter, XML_ATTRIB_USESVIEWS, true);

                // iterate through dataset nodes
                string sDataSetName;
                // Only "dataset" children, compared without regard to case, add names; each read
                // appends to the names already held.
                foreach (System.Xml.XmlNode xNode in xmlFilter.ChildNodes)
                {
                    if (xNode.Name.Equals(XML_NODE_DATASET, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // lets grab all the dataset names
                        sDataSetName = MIROLIX_XmlHelper.AttributeAsString(xNode, MIROLIX_DataProviderFilterList.XML_ATTRIB_NAME, "");
                        // Duplicate dataset names are kept, not merged.
                        DataSetNames.Add(sDataSetName);
                    }
                }
            }
            catch (Exception) { }
        }

        #region to  / fromXml methods
        public virtual void toXml(System.Xml.XmlTextWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(MIROLIX_DataProviderFilterList.XML_NODE_DSN);
                xmlWriter.WriteAttributeString(MIROLIX_DataProviderFilterList.XML_ATTRIB_NAME, Name);
                // Booleans are written as "True" or "False"; the reader is expected to accept them
                // when the file is loaded.
                xmlWriter.WriteAttributeString(XML_ATTRIB_USESSTOREDPROCS, UsesStoredProcedures.ToString());
                xmlWriter.WriteAttributeString(XML_ATTRIB_USESVIEWS, UsesViews.ToString());
                foreach (String sDataSetName in DataSetNames)
                {
                    xmlWriter.WriteStartElement(MIROLIX_DSNFilter.XML_NODE_DATASET);
                    xmlWriter.WriteAttributeString(MIROLIX_DataProviderFilterList.XML_ATTRIB_NAME, sDataSetName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            catch (Exception) { }
        }


        #endregion
    }

    /// <summary>
    /// Extends the base enumeration class for defining the different types of providers available.
    /// </summary>
    public class eMIROLIX_DataProviderType : MIROLIX_Enum_Base<eMIROLIX_DataProviderType>
    {
        public static readonly eMIROLIX_DataProviderType Select = new eMIROLIX_DataProviderType(0, "Select", "Select");
        public static readonly eMIROLIX_DataProviderType TracerPlus = new eMIROLIX_DataProviderType(1, "TracerPlus", "TracerPlus");
        public static readonly eMIROLIX_DataProviderType ODBC = new eMIROLIX_DataProviderType(2, "ODBC", "ODBC");
        public static readonly eMIROLIX_DataProviderType Excel = new eMIROLIX_DataProviderType(3, "Excel", "Excel");
        public static readonly eMIROLIX_DataProviderType Text = new eMIROLIX_DataProviderType(4, "Text", "Text");
        public static readonly eMIROLIX_DataProviderType QB = new eMIROLIX_DataProviderType(5, "QB", "QB");
        public static readonly eMIROLIX_DataProviderType SymbolRFID = new eMIROLIX_DataProviderType(6, "SymbolRFID", "SymbolRFID");
        public static readonly eMIROLIX_DataProviderType LLRP_RFID = new eMIROLIX_DataProviderType(7, "LLRP_RFID", "LLRP_RFID");
        public static readonly eMIROLIX_DataProviderType RFID = new eMIROLIX_DataProviderType(8, "RFID", "RFID");
        public static readonly eMIROLIX_DataProviderType SalesForce = new eMIROLIX_DataProviderType(9, "SalesForce", "SalesForce");

        /// <summary>
        /// Every instance passes through this constructor, including the static fields above, so
        /// the OEM lookup runs when this class is initialized.
        /// </summary>
        public eMIROLIX_DataProviderType(int nKey, string sName, string sValue) : base(nKey, sName, sValue)
        {
            // only attempt load if key == 1 which is the TracerPlus key
            if (nKey == 1)
            {
                // attempt to load the TPAppName.
                string sTPAppName = "TracerPlus";
                // If OEM_Constants throws, the exception escapes the constructor while the static
                // fields are being set up.
                using (OEM_Constants pConsts = new OEM_Constants())
                {
                    sTPAppName = pConsts.Device_AppName;
                }
                // After this line the default "TracerPlus" is never used, because the name from
                // the OEM constants always replaces it.
                this.Value = sTPAppName;
            }
        }

        public static System.Collections.ObjectModel.ReadOnlyCollection<eMIROLIX_DataProviderType> GetValues()
        {
            return GetBaseValues();
        }

        public static eMIROLIX_DataProviderType GetByKey(int nKey)
        {
            return GetBaseByKey(nKey);
        }
    }

    /// <summary>
    /// Event args carrying the alert type, result and process id of a data set event.
    /// </summary>
    public class MIROLIX_DataSet_EventArgs : EventArgs
    {
        private eMIROLIX_AlertType m_eEventType;
        private int m_nProcessId;
        private object m_pResult;

        public eMIROLIX_AlertType EventType
        {
            get { return m_eEventType; }
        }
        public int ProcessId
        {
            get { return m_nProcessId; }
        }
        public object Result
        {
            get { return m_pResult; }
        }

        /// <summary>
        /// The process id lets a handler tell which sync process raised the event.
        /// </summary>
        public MIROLIX_DataSet_EventArgs(eMIROLIX_AlertType eType, object pResult, int nProcId)
        {
            m_eEventType = eType;
            m_pResult = pResult;
            m_nProcessId = nProcId;
        }
    }

}
