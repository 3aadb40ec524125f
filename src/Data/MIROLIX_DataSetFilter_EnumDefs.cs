using MIROLIX.Helpers;

namespace MIROLIX.Data
{
    /// <summary>
    /// An enumerated eMIROLIX_DataSetFilterStaticDynamic data type.
    /// This describes the valid type of filter value loaded
    /// from a project XML file. Filter operands are either
    /// "Static", with a static filter value defined in the project,
    /// or "Dynamic", with a filter value specified by runtime
    /// config data on the device. There are compound filters
    /// that can contain one or more of these fixed or variable filter types.
    /// </summary>
    public enum eMIROLIX_DataSetFilterStaticDynamic
    {
        Static,

        /// <summary>
        /// Value that will be determined at run time by an object
        /// such as Config data file on the device. This would
        /// allow the same project to be used against different
        /// parts systems based on end-user config data files.
        /// </summary>
        Dynamic
    };

    /// <summary>
    /// Each Description holds the SQL operator text for that comparison, so changing it changes the
    /// generated filter expression.
    /// </summary>
    public enum eMIROLIX_ComparisonOperator
    {
        [System.ComponentModel.Description("=")]
        Equal,
        [System.ComponentModel.Description("<>")]
        Not_Equal,
        [System.ComponentModel.Description("LIKE")]
        LIKE,
        [System.ComponentModel.Description(">")]
        Greater_Than,
        [System.ComponentModel.Description(">=")]
        Greater_Than_Equal,
        [System.ComponentModel.Description("<")]
        Less_Than,
        [System.ComponentModel.Description("<=")]
        Less_Than_Equal
    };

    /// <summary>
    /// An enumerated eMIROLIX_FilterValueType data type.
    /// This describes the valid type of filter value loaded
    /// from a project XML file. Each filter will have one
    /// or more value operands of one of these types. There
    /// are "General" type that can be anything, as well as 
    /// "TPClientID" and "Date" that are TracerPlus specific
    /// database column types.
    /// </summary>
    public enum eMIROLIX_FilterValueType
    {
        /// <summary>
        /// Ordinals are implicit; inserting a member shifts later values.
        /// </summary>
        General,
        TPClientID,
        Date
    };
}
