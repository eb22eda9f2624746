/*
 * Sources a position data filter can map from.
 */
namespace SOLRETOR.Data.Enums
{
    public enum PositionDataFilterMappingType
    {
        Column,
        Constant,
        Expression,
        CalculatedField
    }
}
