/*
 * Switches between straight processing and holdings processing.
 */
namespace SOLRETOR.Data.Enums
{
    public enum ProcessingType
    {
        StraightProcessing,
        HoldingsProcessing
    }
}
