using System.ComponentModel;

namespace MIROLIX.Data
{
    /// <summary>
    /// Fields for Data Export type datasets have an enumerated
    /// ODBC data type.
    /// </summary>
    public enum eMIROLIX_ColExtendedProps_ODBCDataTypes
    {
        Text,
        Binary
    }

    /// <summary>
    /// Fields for Data Export type datasets have an enumerated
    /// TP data type.
    /// </summary>
    public enum eMIROLIX_ColExtendedProps_TPDataTypes
    {
        Text = 0,
        DropDown = 1,
        Checkbox = 2,
        Variable = 3,
        Signature = 4,
        Calculated = 5,
        Image = 8
    }




    /// <summary>
    /// Description strings are the user-facing labels for each sync mode.
    /// </summary>
    public enum eMIROLIX_SyncUpdateType
    {
        [System.ComponentModel.Description("Append")]
        Append,
        [System.ComponentModel.Description("Overwrite")]
        Overwrite,
        [System.ComponentModel.Description("Update Existing")]
        UpdateExisting,
        [System.ComponentModel.Description("Update Existing, Append If Not Found")]
        UpdateExistingAppendIfNotFound,
        [System.ComponentModel.Description("Delete Existing")]
        DeleteExisting
    }
}
