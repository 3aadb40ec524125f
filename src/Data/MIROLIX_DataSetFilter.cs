/*
 * Holds one column filter for a MIROLIX_DataSet, made of a column, a comparison operator and a
 * value. getFilterExpression turns the filter into text of the form qualified column, operator,
 * literal, and checkDataRow tests a single DataRow directly in code. Property setters raise
 * PropertyChanged so a bound view can refresh. toXml and fromXml write and read one filterfield
 * element. fromXml needs the dataset given to the constructor so it can resolve the column, first
 * by name and then by the saved index.
 */
using System;
using System.Data;
using System.Globalization;

using MIROLIX.Helpers;
using System.Xml;

namespace MIROLIX.Data
{
    public class MIROLIX_DataSetFilter : System.ComponentModel.INotifyPropertyChanged
    {
        #region XML_LAYOUT
        /// <summary>
        /// Element and attribute names shared by toXml and fromXml. If one of them is renamed,
        /// fromXml falls back to its defaults when it reads XML written under the old name.
        /// </summary>
        public const string XML_ELE_FILTERFIELDS = "filterfields";
        public const string XML_ELE_DESTFILTERFIELDS = "filterfields_dest";

        public const string XML_ELE_FILTERFIELD = "filterfield";
        public const string XML_ATTRIB_FILTERCOLNAME = "columnname";
        public const string XML_ATTRIB_FILTERINDEX = "f_idx";
        public const string XML_ATTRIB_FILTERVALUE = "filtervalue";
        public const string XML_ATTRIB_FILTERTYPE = "filtertype";
        public const string XML_ATTRIB_FILTERVALUETYPE = "valuetype";
        public const string XML_ATTRIB_COMPAREOPERATOR = "compareoperator";
        public const string XML_ATTRIB_FILTERSTATICDYN = "staticdynamic";
        #endregion

        #region DATAMEMBERS
        /// <summary>
        /// Notifies the View/Stage when a Property Value Changes
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so the null check and the call both use the same
        /// delegate even if a subscriber detaches in between. Any exception a handler throws is
        /// swallowed, so a failing listener cannot interrupt a property set.
        /// </summary>
        public void FirePropertyChanged(string sPropertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler pTempHold;
            pTempHold = PropertyChanged;
            if (pTempHold != null)
            {
                try
                {
                    pTempHold(this, new System.ComponentModel.PropertyChangedEventArgs(sPropertyName));
                }
                catch { }
            }
        }
        /// <summary>
        /// Stays null when the parameterless constructor is used. fromXml then returns without
        /// reading anything.
        /// </summary>
        MIROLIX_DataSet m_pDataSet;
        System.Data.DataColumn m_pColumn;
        eMIROLIX_ComparisonOperator m_eComaprisonOp = eMIROLIX_ComparisonOperator.Equal;
        eMIROLIX_FilterValueType m_eFilterValueType = eMIROLIX_FilterValueType.General;
        eMIROLIX_DataSetFilterStaticDynamic m_eFilterType = eMIROLIX_DataSetFilterStaticDynamic.Static;
        string m_sFilterValue;
        /// <summary>
        /// -1 means no column index was saved. fromXml uses this index only when it falls within
        /// the dataset's column count.
        /// </summary>
        int m_nFieldIndex = -1;
        /// <summary>
        /// Starts at -1 until a caller assigns an id. This class only stores the value and never
        /// reads it.
        /// </summary>
        int m_nFilterId = -1;
        bool m_bLiveFilter;

        /// <summary>
        /// These wrap the column name in getFilterExpression and default to backquotes. A caller
        /// can replace both to produce a different quoting syntax.
        /// </summary>
        protected string m_sTableFieldOpenQualifier = "`";
        protected string m_sTableFieldCloseQualifier = "`";
        #endregion

        #region CONSTRUCT_DESTROY
        public MIROLIX_DataSetFilter()
        {
        }
        public MIROLIX_DataSetFilter(MIROLIX_DataSet pDataSet)
        {
            m_pDataSet = pDataSet;
        }
        #endregion

        #region PROPERTIES
        public int FilterId { get { return m_nFilterId; } set { m_nFilterId = value; } }
        public System.Data.DataColumn FilterField
        {
            get { return m_pColumn; }
            // The setter compares before assigning, so setting the current value again raises no
            // event.
            set { if (value != m_pColumn) { m_pColumn = value; FirePropertyChanged("FilterField"); } }
        }
        public eMIROLIX_ComparisonOperator ComparisonOperator
        {
            get { return m_eComaprisonOp; }
            set { if (value != m_eComaprisonOp) { m_eComaprisonOp = value; FirePropertyChanged("ComparisonOperator"); } }
        }
        public eMIROLIX_DataSetFilterStaticDynamic FilterType
        {
            get { return m_eFilterType; }
            set
            {
                if (value != m_eFilterType)
                {
                    m_eFilterType = value;
                    // Switching to Dynamic goes through FilterValue, which replaces the value with
                    // "(n/a)" and raises FilterValue before FilterType. Switching back to Static
                    // leaves "(n/a)" in place.
                    if (m_eFilterType == eMIROLIX_DataSetFilterStaticDynamic.Dynamic)
                    {
                        FilterValue = "(n/a)";
                    }
                    FirePropertyChanged("FilterType");
                }
            }
        }
        public string FilterValue
        {
            get { return m_sFilterValue; }
            set { if (value != m_sFilterValue) { m_sFilterValue = value; FirePropertyChanged("FilterValue"); } }
        }
        public bool LiveFilter
        {
            get { return m_bLiveFilter; }
            set { m_bLiveFilter = value; }
        }

        /// <summary>
        /// For a Dynamic filter this always shows "(n/a)", whatever is stored in m_sFilterValue.
        /// </summary>
        public string FilterValue_Display
        {
            get { if (m_eFilterType == eMIROLIX_DataSetFilterStaticDynamic.Dynamic)
                { 
                    return "(n/a)";
                }
                return m_sFilterValue; 
            }
            set
            {
                // This raises FilterValue only when the value actually changes, and then always
                // raises FilterValue_Display.
                FilterValue = value;
                FirePropertyChanged("FilterValue_Display");
            }
        }

        public int FieldIndex
        {
            get { return m_nFieldIndex; }
            // Unlike the properties above, this fires on every set, even when the value is
            // unchanged.
            set { m_nFieldIndex = value; FirePropertyChanged("FieldIndex"); }
        }

       

        /// <summary>
        /// Setting this raises no PropertyChanged, and neither do the qualifier properties below or
        /// LiveFilter.
        /// </summary>
        public eMIROLIX_FilterValueType FilterValueType
        {
            get { return m_eFilterValueType; }
            set { m_eFilterValueType = value; }
        }
        public string TableFieldOpenQualifier
        {
            get { return m_sTableFieldOpenQualifier; }
            set { m_sTableFieldOpenQualifier = value; }
        }

        public string TableFieldCloseQualifier
        {
            get { return m_sTableFieldCloseQualifier; }
            set { m_sTableFieldCloseQualifier = value; }
        }
        #endregion

        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// FilterField must be set before calling, because its ColumnName is read unconditionally.
        /// For example, an Int32 column Age with Greater_Than and value "30" gives `Age` &gt; 30.
        /// </summary>
        public string getFilterExpression()
        {
            string expr;
          

            switch (ComparisonOperator)
            {
                case eMIROLIX_ComparisonOperator.Equal:
                    {
                        expr = " = ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.Not_Equal:
                    {
                        expr = " <> ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.LIKE:
                    {
                        expr = " LIKE ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.Greater_Than:
                    {
                        expr = " > ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.Greater_Than_Equal:
                    {
                        expr = " >= ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.Less_Than:
                    {
                        expr = " < ";
                        break;
                    }
                case eMIROLIX_ComparisonOperator.Less_Than_Equal:
                    {
                        expr = " <= ";
                        break;
                    }
                // Any operator not listed above falls back to equality.
                default:
                    {
                        expr = " = ";
                        break;
                    }
            }
            return m_sTableFieldOpenQualifier + FilterField.ColumnName + m_sTableFieldCloseQualifier +
                expr + _getFilterValue();
        }

        private string _getFilterValue()
        {            
            string filterValue = "";

            // A null value becomes the empty quoted literal '' rather than an empty unquoted
            // operand.
            if (FilterValue == null)
            {
                return "''";
            }

            // The value is quoted when the column is String or Char, or when the text is not a
            // literal that can stand unquoted. Embedded single quotes are doubled, so O'Neil
            // becomes 'O''Neil'. A Double column with value "abc" is also quoted, while "2.5" on
            // that column stays bare.
            if (FilterField.DataType == typeof(String)
                || FilterField.DataType == typeof(Char)
                || !_isSafeLiteral(FilterValue))
            {
                filterValue = FilterValue.Replace("'", "''");
                filterValue = "'" + filterValue + "'";
            }
            else
            {
                filterValue = FilterValue;
            }
            return filterValue;
        }

        private static bool _isSafeLiteral(string sValue)
        {
            decimal dTemp;
            bool bTemp;
            // The invariant culture means "1.5" parses the same on every locale.
            // NumberStyles.Float admits a sign, a decimal point and an exponent, such as "-1.5e3",
            // but not thousands separators. bool.TryParse accepts true or false in any letter
            // case.
            if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dTemp)
                || bool.TryParse(sValue, out bTemp))
            {
                return true;
            }
            // Also accepts a #-delimited literal with no # or single quote between the delimiters:
            // "#abc#" passes, while "#a'b#" fails. For "##" the inner search covers zero
            // characters and returns -1, so it passes too.
            return sValue.Length >= 2 && sValue.StartsWith("#") && sValue.EndsWith("#")
                && sValue.IndexOfAny(new char[] { '#', '\'' }, 1, sValue.Length - 2) < 0;
        }

        /// <summary>
        /// Returns true only when the row's value satisfies the operator. A null row, or any
        /// exception (including a null FilterField), yields false.
        /// </summary>
        public bool checkDataRow(DataRow pRow)
        {
            if (pRow == null)
            {
            return false;
            }

            try
            {
                bool bIsNumber = false;
                // Only Int16, Int32 and Int64 columns compare numerically. Every other type,
                // decimals and doubles included, uses the string comparison branches.
                if (FilterField.DataType.FullName == "System.Int16"
                        || FilterField.DataType.FullName == "System.Int32"
                        || FilterField.DataType.FullName == "System.Int64"
                    )
                {
                    bIsNumber = true;
                }

                // The cell value is compared as its ToString text. A DBNull cell gives an empty
                // string, which long.Parse rejects, so a null cell in an integer column never
                // matches.
                string sValue = pRow[FilterField.ColumnName].ToString();
                long nValue = 0;
                long nFilterValue = -1;

                // Both sides are parsed before the operator is checked. If the filter value is not
                // an integer, even Equal and Not_Equal return false through the catch. Parsing
                // makes ordering numeric: row "9" is less than filter "10".
                if (bIsNumber)
                {
                    nValue = long.Parse(sValue);
                    nFilterValue = long.Parse(FilterValue);
                }

                switch (ComparisonOperator)
                {
                    case eMIROLIX_ComparisonOperator.Equal:
                        {
                            // Equal and Not_Equal compare the exact text, even for integer
                            // columns. So row 7 with filter "007" is not Equal, although the
                            // numeric operators would treat the two as the same.
                            if (sValue == FilterValue)
                            {
                                return true;
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.Not_Equal:
                        {
                            if (sValue != FilterValue)
                            {
                                return true;
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.Greater_Than:
                        {
                            if (!bIsNumber)
                            {
                                if (MIROLIX_GenHelper.CompareStrings(sValue, FilterValue) > 0)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (bIsNumber && nValue > nFilterValue)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.Greater_Than_Equal:
                        {
                            if (!bIsNumber)
                            {
                                if (MIROLIX_GenHelper.CompareStrings(sValue, FilterValue) >= 0)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (bIsNumber && nValue >= nFilterValue)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.Less_Than:
                        {
                            if (!bIsNumber)
                            {
                                if (MIROLIX_GenHelper.CompareStrings(sValue, FilterValue) < 0)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (bIsNumber && nValue < nFilterValue)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.Less_Than_Equal:
                        {
                            if (!bIsNumber)
                            {
                                if (MIROLIX_GenHelper.CompareStrings(sValue, FilterValue) <= 0)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (bIsNumber && nValue <= nFilterValue)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case eMIROLIX_ComparisonOperator.LIKE:
                        {
                            // comparison will take place on the conection/lookup end
                            if (sValue == FilterValue)
                            {
                                return true;
                            }
                            break;
                        }
                }

            }
            catch
            {
                return false;
            }

            // Didnt match anything so no match.
            return false;
        }
        #endregion

        #region XML
        /// <summary>
        /// A null writer is ignored. A null FilterField is written as an empty column name, and the
        /// enums are written by their names.
        /// </summary>
        public void toXml(System.Xml.XmlWriter pXmlDest)
        {
            if (pXmlDest == null)
            {
                return;
            }
            pXmlDest.WriteStartElement(XML_ELE_FILTERFIELD);
            string sTempName = "";
            if(FilterField != null)
            {
                sTempName = this.FilterField.ColumnName;
            }
            pXmlDest.WriteAttributeString(XML_ATTRIB_FILTERCOLNAME, sTempName);
            pXmlDest.WriteAttributeString(XML_ATTRIB_FILTERINDEX, FieldIndex.ToString());
            pXmlDest.WriteAttributeString(XML_ATTRIB_COMPAREOPERATOR, ComparisonOperator.ToString());
            pXmlDest.WriteAttributeString(XML_ATTRIB_FILTERVALUE, FilterValue);
            pXmlDest.WriteAttributeString(XML_ATTRIB_FILTERVALUETYPE, FilterValueType.ToString());
            pXmlDest.WriteAttributeString(XML_ATTRIB_FILTERSTATICDYN, FilterType.ToString());
            pXmlDest.WriteEndElement();
        }
        /// <summary>
        /// Returns early on a null node or a missing dataset, so nothing is changed in either case.
        /// The attributes are applied through the properties, so each one can raise
        /// PropertyChanged.
        /// </summary>
        public void fromXml(System.Xml.XmlNode pNode)
        {
            if (pNode == null)
            {
                return;
            }

            if (m_pDataSet == null)
            {
                return;
            }

            FilterValue = MIROLIX_XmlHelper.AttributeAsString(pNode, XML_ATTRIB_FILTERVALUE, "");
            FilterValueType = (eMIROLIX_FilterValueType) MIROLIX_XmlHelper.AttributeAsEnum(pNode, XML_ATTRIB_FILTERVALUETYPE, typeof(eMIROLIX_FilterValueType), eMIROLIX_FilterValueType.General);
            FieldIndex = MIROLIX_XmlHelper.AttributeAsInt(pNode, XML_ATTRIB_FILTERINDEX, -1);
            ComparisonOperator = (eMIROLIX_ComparisonOperator)MIROLIX_XmlHelper.AttributeAsEnum(pNode, XML_ATTRIB_COMPAREOPERATOR, typeof(eMIROLIX_ComparisonOperator), eMIROLIX_ComparisonOperator.Equal);

            // FilterType is set after FilterValue. A saved Dynamic filter therefore ends with
            // "(n/a)" as its value, whatever value was loaded.
            FilterType = (eMIROLIX_DataSetFilterStaticDynamic)MIROLIX_XmlHelper.AttributeAsEnum(pNode, XML_ATTRIB_FILTERSTATICDYN, typeof(eMIROLIX_DataSetFilterStaticDynamic), eMIROLIX_DataSetFilterStaticDynamic.Static);
            string sFieldColName = MIROLIX_XmlHelper.AttributeAsString(pNode, XML_ATTRIB_FILTERCOLNAME, "");

            // The column name takes priority. The saved index is used only when the name lookup
            // returns null.
            FilterField = m_pDataSet.getColumnByDataColumnName(sFieldColName);

            if (FilterField == null)
            {
                // A negative index means none was saved, and an index beyond the column count names
                // no column; either way FilterField stays null.
                if ((FieldIndex >= 0) && (FieldIndex < m_pDataSet.Columns.Count))
                {
                    FilterField = m_pDataSet.Columns[FieldIndex];
                }
            }

        }
        #endregion
    }
}
