/*
 * Reads XmlNode attributes as strings, integers, booleans, enum values and MIROLIX_Enum_Base
 * members. Each typed reader first asks AttributeAsString for the raw text with a null default and
 * then parses it, so a missing attribute and unparsable text both fall back to the caller's
 * default. Booleans and plain enums are parsed by MIROLIX_GenHelper.
 */
using System;
using System.Xml;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// Reads typed attribute values; a missing attribute, or one that does not parse, gives the
    /// caller's default.
    /// </summary>
    public static class MIROLIX_XmlHelper
    {
        public static string AttributeAsString(XmlNode pNode, string sAttribute, string sDefault)
        {
            // Node kinds that are not elements, such as text nodes, have a null Attributes
            // collection.
            if ((pNode == null) || (pNode.Attributes == null))
            {
                return sDefault;
            }
            XmlAttribute pAttrib = pNode.Attributes[sAttribute];
            if (pAttrib == null)
            {
                return sDefault;
            }
            return pAttrib.Value;
        }

        public static int AttributeAsInt(XmlNode pNode, string sAttribute, int nDefault)
        {
            int nValue;
            // TryParse fails on the null that a missing attribute gives, so an absent attribute or
            // "12a" yields nDefault, while " 12 " parses to 12.
            if (Int32.TryParse(AttributeAsString(pNode, sAttribute, null), out nValue))
            {
                return nValue;
            }
            return nDefault;
        }

        public static bool AttributeAsBool(XmlNode pNode, string sAttribute, bool bDefault)
        {
            return MIROLIX_GenHelper.StringToBool(AttributeAsString(pNode, sAttribute, null), bDefault);
        }

        public static object AttributeAsEnum(XmlNode pNode, string sAttribute, Type tEnum, object pDefault)
        {
            return MIROLIX_GenHelper.StringAsEnum(AttributeAsString(pNode, sAttribute, null), tEnum, pDefault);
        }

        /// <summary>
        /// Finds a MIROLIX_Enum_Base member by the name that its ToString wrote.
        /// </summary>
        public static T AttributeAsMIROLIXEnum<T>(XmlNode pNode, string sAttribute, Type tEnum, T pDefault) where T : MIROLIX_Enum_Base<T>
        {
            // tEnum is not read, because the members come from T. A missing attribute gives a null
            // name, which Equals never matches, so pDefault is returned.
            string sName = AttributeAsString(pNode, sAttribute, null);
            foreach (T pValue in MIROLIX_Enum_Base<T>.GetBaseValues())
            {
                if (pValue.Name.Equals(sName, StringComparison.OrdinalIgnoreCase))
                {
                    return pValue;
                }
            }
            return pDefault;
        }
    }
}
