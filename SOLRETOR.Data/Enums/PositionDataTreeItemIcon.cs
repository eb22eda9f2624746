/*
 * Icons for position data tree items, covering unmapped and empty states, mapping kinds and unary
 * states.
 */
namespace SOLRETOR.Data.Enums
{
    /// <summary>
    /// Many mapping kinds have a plain member and an Obligatory twin, so the icon carries both the
    /// kind and whether the item is required.
    /// </summary>
    public enum PositionDataTreeItemIcon
    {
        IsNotMapped,
        IsEmptyObligatory,
        IsEmptyNonObligatory,

        IsColumn,
        IsConstant,
        IsExpression,

        IsUnaryActive,
        IsUnaryInactive,

        IsUnaryGroupActive,
        IsUnaryGroupInactive,

        IsColumnObligatory,
        IsConstantObligatory,
        IsExpressionObligatory,

        /// <summary>
        /// IsNotMapped is zero and is therefore the default icon.
        /// </summary>
        IsBelongToParent,

        IsCalculatedField,
        IsCalculatedFieldObligatory,

        IsLookUpRule,
        IsLookUpRuleObligatory,

        IsRestrictedParent,
        IsRestrictedParentObligatory
    }
}
