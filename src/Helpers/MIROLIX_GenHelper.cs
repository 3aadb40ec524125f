using System;
using System.IO;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// General string helpers shared by all parts.
    /// </summary>
    public static class MIROLIX_GenHelper
    {
        /// <summary>
        /// Adds a directory separator when the path does not end in one. A null or empty path is
        /// returned as it is, so "no directory" stays empty.
        /// </summary>
        public static string MakeDirEndInSlash(this string sDir)
        {
            if (String.IsNullOrEmpty(sDir))
            {
                return sDir;
            }
            if (sDir.EndsWith("\\") || sDir.EndsWith("/"))
            {
                return sDir;
            }
            return sDir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Orders two strings without regard to case; null sorts first.
        /// </summary>
        public static int CompareStrings(string sFirst, string sSecond)
        {
            return String.Compare(sFirst, sSecond, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the bytes of a base64 string, or null when the text is not valid base64.
        /// </summary>
        public static byte[] DecodeBase64(string sEncoded)
        {
            try
            {
                return Convert.FromBase64String(sEncoded);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses an enum member by name or number ("007" gives the member of value 7); a missing
        /// text or one naming no member gives the default.
        /// </summary>
        public static object StringAsEnum(string sValue, Type tEnum, object pDefault)
        {
            try
            {
                object pValue = Enum.Parse(tEnum, sValue.Trim(), true);
                if (Enum.IsDefined(tEnum, pValue))
                {
                    return pValue;
                }
            }
            catch
            {
            }
            return pDefault;
        }

        /// <summary>
        /// Reads "1"/"0" as the wire writes them, and "true"/"false" in any case; anything else
        /// gives the default.
        /// </summary>
        public static bool StringToBool(string sValue, bool bDefault)
        {
            if (sValue == null)
            {
                return bDefault;
            }
            sValue = sValue.Trim();
            if (sValue == "1")
            {
                return true;
            }
            if (sValue == "0")
            {
                return false;
            }
            bool bValue;
            if (Boolean.TryParse(sValue, out bValue))
            {
                return bValue;
            }
            return bDefault;
        }
    }
}
