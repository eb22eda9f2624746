using System.Collections.Generic;

namespace SOLRETOR.Common.CusomExpressionParser
{
    /// <summary>
    /// Parses an expression into its tokens
    /// </summary>
    public interface IExpressionParser
    {
        List<TokenData> Parse(string expression);

        bool IsNameInExpression(string expression, string name);
    }
}
