/*
 * Four actions for a destination field, with no explicit numeric values.
 */
namespace MIROLIX.IO
{
    public enum eMIROLIX_DestinationFieldAction
    {
        Overwrite,
        Sum,
        Subtract,
        DoNothing
    }
}
