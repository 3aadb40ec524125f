/*
 * Keeps a data provider that can only be supplied at construction, plus a settable edit form, and
 * lets callers raise DataSetSelected so that listeners receive the chosen data set inside event
 * args.
 */
using System.Windows.Forms;

namespace MIROLIX.Data
{
    public class MIROLIX_DataSet_Controller
    {
        private Form m_pEditForm;
        private BindingSource m_pBSDataSet;
        private BindingSource m_pBSDataSource;
        private MIROLIX_DataProvider m_pDataProvider;


        /// <summary>
        /// Leaves DataProvider null, since that property has no setter.
        /// </summary>
        public MIROLIX_DataSet_Controller() { }

        public MIROLIX_DataSet_Controller(MIROLIX_DataProvider pDataProvider) {
            m_pDataProvider = pDataProvider;
        }

        public event DataSetSelectedEventHandler DataSetSelected;
        /// <summary>
        /// Does nothing if no handler is subscribed.
        /// </summary>
        public void FireDataSetSelected(MIROLIX_DataSet pDataSet) {
            // Fire our own event handler (if set) when a data set is selected
            if (DataSetSelected != null) {
                DataSetSelected(this, new MIROLIX_DataSetSelected_EventArgs(pDataSet));
            }
        }

        public Form EditForm {
            get { return m_pEditForm; }
            set { m_pEditForm = value; }
        }

        public MIROLIX_DataProvider DataProvider {
            get { return m_pDataProvider; }
        }
    }
}
