using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// Base of enumeration classes whose members are static instances with a key, a name and a
    /// display value. Every instance registers itself, so the members can be listed and found by
    /// key; ToString gives the name.
    /// </summary>
    public abstract class MIROLIX_Enum_Base<T> where T : MIROLIX_Enum_Base<T>
    {
        private static List<T> m_aValues = new List<T>();

        private int m_nKey;
        private string m_sName;
        private string m_sValue;

        protected MIROLIX_Enum_Base(int nKey, string sName, string sValue)
        {
            m_nKey = nKey;
            m_sName = sName;
            m_sValue = sValue;
            m_aValues.Add((T)this);
        }

        public int Key
        {
            get { return m_nKey; }
        }

        public string Name
        {
            get { return m_sName; }
        }

        public string Value
        {
            get { return m_sValue; }
            set { m_sValue = value; }
        }

        public override string ToString()
        {
            return m_sName;
        }

        public static ReadOnlyCollection<T> GetBaseValues()
        {
            // T's members register from its static fields, and T has no static constructor, so
            // its type initializer is run here first on every runtime.
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            return m_aValues.AsReadOnly();
        }

        public static T GetBaseByKey(int nKey)
        {
            foreach (T pValue in GetBaseValues())
            {
                if (pValue.Key == nKey)
                {
                    return pValue;
                }
            }
            return null;
        }
    }
}
