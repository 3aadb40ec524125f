using System;
using System.Windows.Forms;

namespace MIROLIX.Data
{
    /**
     * Class used to encapsulate an even for events triggered as a result
     * of a field change in the trueplot database.
     * 
     * ***/
    public class MIROLIX_Field_TP_EventArgs : EventArgs
    {
        private MIROLIX_Field m_pField;

        /**
        * Field that is triggering the event
        * **/
        public MIROLIX_Field Field { get { return m_pField; } }

        /**
         * Constructor
         * 
         * ***/
        public MIROLIX_Field_TP_EventArgs(MIROLIX_Field pField) {
            // Stored as given, null included. Field has no setter, so the value stays fixed for
            // the life of the args.
            m_pField = pField;
        }
    } // class MIROLIX_Field_TP_EventArgs
}
