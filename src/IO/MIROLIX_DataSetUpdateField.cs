/*
 * Records one destination column of a MIROLIX_DataSet and round-trips it through XML as an
 * updatefield element that carries the column name. toXml writes the current DestinationField's
 * name, and fromXml resolves a stored name back to a column through the data set given to the
 * constructor.
 */
using System.Data;
using MIROLIX.Helpers;
using MIROLIX.Data;
using System.Xml;

namespace MIROLIX.IO
{
    public class MIROLIX_DataSetUpdateField
    {
        #region Private Members 

        private MIROLIX_DataSet m_pDataSet;
        private DataColumn m_pColumn;
        #endregion

        #region Public Properties

        public DataColumn DestinationField
        {
            get
            {
                return m_pColumn;
            }
            set
            {
                m_pColumn = value;
            }
        }

        #endregion

        #region Constructors

        public MIROLIX_DataSetUpdateField(MIROLIX_DataSet pDataSet)
        {
            m_pDataSet = pDataSet;
        }
        #endregion

        #region To XML

        public void toXml(XmlWriter pXmlDest)
        {
            if (pXmlDest == null)
                return;

            // Nothing is written when the writer or DestinationField is null, so the XML may hold
            // no updatefield element at all.
            if (this.DestinationField == null)
                return;

            pXmlDest.WriteStartElement("updatefield");
            pXmlDest.WriteAttributeString("columnname", this.DestinationField.ColumnName);
            pXmlDest.WriteEndElement();
        }

        #endregion

        #region From XML

        public void fromXml(XmlNode pNode)
        {
            if (pNode == null)
                return;

            // Without a data set there is nothing to resolve against, so DestinationField keeps
            // its old value.
            if (m_pDataSet == null)
                return;

            string sColName = MIROLIX_XmlHelper.AttributeAsString(pNode, "columnname", "");
            // The lookup result replaces DestinationField whatever it is, and a missing columnname
            // attribute makes it look up an empty name.
            this.DestinationField = m_pDataSet.Columns[sColName]; 
        }
        #endregion
    }
}
