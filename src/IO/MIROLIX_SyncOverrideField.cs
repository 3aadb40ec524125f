/*
 * Pairs a MIROLIX_Field with the ids of the sync profile and process it belongs to.
 */
using MIROLIX.Data;
namespace MIROLIX.IO
{
    public class MIROLIX_SyncOverrideField
    {
        #region Private Properties

        /// <summary>
        /// Both ids start at -1 until assigned.
        /// </summary>
        private int m_nSyncProfileId = -1;
        private int m_nSyncProcessId = -1;
        private MIROLIX_Field m_pField = null;

        #endregion

        #region Public Properties

        public int SyncProfileId
        {
            get
            {
                return m_nSyncProfileId;
            }
            set
            {
                m_nSyncProfileId = value;
            }
        }

        public int SyncProcessId
        {
            get
            {
                return m_nSyncProcessId;
            }
            set
            {
                m_nSyncProcessId = value;
            }
        }




        /// <summary>
        /// The getter creates an empty MIROLIX_Field on first read when none is set, so a read
        /// never returns null. Assigning null clears it only until the next read.
        /// </summary>
        public MIROLIX_Field SyncField
        {
            get
            {
                if (m_pField == null)
                    m_pField = new MIROLIX_Field();

                return m_pField;
            }
            set
            {
                m_pField = value;
            }
        }
        #endregion
    }
}
