/*
 * Delegate signatures for dataset and field events; the dataset event and the alert share one
 * signature, and the refresh-complete delegate takes plain EventArgs.
 */
using System;

namespace MIROLIX.Data
{
    public delegate void DataSetSelectedEventHandler(object sender,
        MIROLIX_DataSetSelected_EventArgs e);
    public delegate void MIROLIX_DataSetEvent(object sender, MIROLIX_DataSet_EventArgs eEventInfo);
    public delegate void MIROLIX_OnAlert(object sender, MIROLIX_DataSet_EventArgs eEventInfo);
    public delegate void FieldTypeChangedEventHandler(object sender, MIROLIX_Field_TP_EventArgs e);
    public delegate void DataSet_DataRefresh_Complete(object sender, EventArgs e);
}
