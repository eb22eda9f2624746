 /*
  * Icons that mark an expression rule as an AND or an OR.
  */
 namespace SOLRETOR.Data.Enums
{
    public enum ExpressionRulesIcon
    {
        AndRule,
        OrRule
    }
}
