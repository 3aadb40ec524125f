/*
 * Holds the shared enums and the device interface used by datasets and live sync. The alert values
 * carry Description text for display. Filter combination has a third value, NOTSET, next to AND
 * and OR. The sync direction enum is declared in the IO namespace inside this same file.
 */
using System;

using MIROLIX.Helpers;
using MIROLIX.IO;
using TP_Connect.OEM;       // Access to device manager

namespace MIROLIX.Data
{
    public enum eMIROLIX_AlertType
    {
        [System.ComponentModel.Description("Destination Data Insert")]
        DataInsert_Dest,
        [System.ComponentModel.Description("Destination Data Update")]
        DataUpdate_Dest,
        [System.ComponentModel.Description("Source Data Insert")]
        DataInsert_Source,
        [System.ComponentModel.Description("Data Update Mode Start")]
        DataUpdateModeStart,
        [System.ComponentModel.Description("Data Update Mode End")]
        DataUpdateModeEnd,
        [System.ComponentModel.Description("Destination Data Delete")]
        DataDelete_Dest
    }

    public enum eMIROLIX_DataType
    {
        General,
        Number,
        DateTime
    };

    public enum eMIROLIX_DataSetFilterType
    {
        AND,
        OR,
        NOTSET
    };

    /// <summary>
    /// Each call reports its outcome as a Boolean; the interface does not say what false means or
    /// whether the calls may be repeated.
    /// </summary>
    public interface iMIROLIX_DataSetDevice
    {
        Boolean start();
        Boolean stop();
        Boolean restartDevice();
    }
}

namespace MIROLIX.IO
{
    public enum eMIROLIX_LiveSyncProcessDirection
    {
        ToPDA,
        FromPDA
    }
}
