/*
 * Describes one sort rule for a sync process: the profile and process it belongs to, the index of
 * the field to sort on, and a sort type from eMIROLIX_SortBy.
 */
using MIROLIX.Helpers;

namespace MIROLIX.IO
{
    public class MIROLIX_SyncProcessSortBy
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

        public int FieldIndex
        {
            get
            {
                return m_nFieldIndex;
            }
            set
            {
                m_nFieldIndex = value;
            }
        }

        public eMIROLIX_SortBy SortType
        {
            get
            {
                return m_eSortType;
            }
            set
            {
                m_eSortType = value;
            }
        }

        #endregion

        #region Private Members

        private int m_nProfileId = -1;
        private int m_nProcessId = -1;
        /// <summary>
        /// FieldIndex starts at -1 until assigned, as do the two ids.
        /// </summary>
        private int m_nFieldIndex = -1;
        /// <summary>
        /// With no initializer, the sort type starts at the enum's zero value rather than -1.
        /// </summary>
        private eMIROLIX_SortBy m_eSortType;

        #endregion
    }
}
