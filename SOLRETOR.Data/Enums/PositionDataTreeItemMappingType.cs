/*
 * Kinds of mapping a position data tree item can hold.
 */
namespace SOLRETOR.Data.Enums
{
    public enum PositionDataTreeItemMappingType
    {
        Column,
        Constant,
        Expression,
        EmptyField,
        CalculatedField,
        LookUpRule
    }
}
