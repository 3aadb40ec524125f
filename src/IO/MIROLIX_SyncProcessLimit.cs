/*
 * Holds a row window for a sync process: the profile and process ids plus a start row and a row
 * count limit, all plain settable values.
 */
using MIROLIX.Data;

namespace MIROLIX.IO
{
    public class MIROLIX_SyncProcessLimit
    {
        #region Public Members

        public int ProfileId
        {
            get
            {
                return m_nProfileId;
            }
            set
            {
                m_nProfileId = value;
            }
        }

        public int ProcessId
        {
            get
            {
                return m_nProcessId;
            }
            set
            {
                m_nProcessId = value;
            }
        }

        public int StartRow
        {
            get
            {
                return m_nStartRow;
            }
            set
            {
                m_nStartRow = value;
            }
        }

        public int Limit
        {
            get
            {
                return m_nLimit;
            }
            set
            {
                m_nLimit = value;
            }
        }

        #endregion

        #region Private Members

        private int m_nProfileId = -1;
        private int m_nProcessId = -1;
        /// <summary>
        /// All four values default to -1 until set. No setter checks ranges, so a negative start
        /// row or limit is stored as given.
        /// </summary>
        private int m_nStartRow = -1;
        private int m_nLimit = -1;

        #endregion
    }
}
