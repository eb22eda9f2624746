/*
 * Result of a post-process expression rule; False is zero.
 */
namespace SOLRETOR.Data.Enums
{
    public enum PostProcessExpressionRuleResult
    {
        False,
        True
    }
}
