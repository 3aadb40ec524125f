/*
 * Extends MIROLIX_DataSetFilter with the ids of the sync profile and process that the filter
 * belongs to.
 */
using MIROLIX.Data;

namespace MIROLIX.IO
{
    public class MIROLIX_SyncProcessFilter : MIROLIX_DataSetFilter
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

        #endregion

        #region Private Members

        /// <summary>
        /// Both ids stay -1 until assigned.
        /// </summary>
        private int m_nProfileId = -1;
        private int m_nProcessId = -1;

        #endregion
    }
}
