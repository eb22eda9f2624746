using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using SOLRETOR.Common.CusomExpressionParser;

/// <summary>
/// Extracts column names from an expression string in two passes.
/// </summary>
public class RegexExpressionParser : IExpressionParser
{
    public List<TokenData> Parse(string expression)
    {
        var result = new List<TokenData>();
        // Lookarounds capture the text between each pair of square brackets without the brackets
        // themselves. The lazy match stops at the first closing bracket.
        var matches = Regex.Matches(expression, @"(?<=\[).*?(?=\])");
        foreach (Match match in matches)
        {
            var sub = match.Value;
            result.Add(new TokenData(TokenData.TokenType.ColumnName, sub.Trim()));
            // Only the first occurrence of each bracketed name is removed, so the second pass does
            // not pick it up again. The matches were already collected from the original string,
            // so removing text does not disturb this loop.
            int index = expression.IndexOf("[" + sub + "]");
            int length = sub.Length + 2;
            if (index != -1 && length > 0)
            {
                expression = expression.Remove(index, length);
            }
        }

        var namePattern = @"[$-\x27\2A-_0-9A-Za-z]+";
        matches = Regex.Matches(expression, namePattern);
        foreach (Match match in matches)
        {
            result.Add(new TokenData(TokenData.TokenType.ColumnName, match.Value));
        }

        return result;
    }

    public bool IsNameInExpression(string expression, string name)
    {
        var parsed = Parse(expression);
        // The comparison is exact and case-sensitive. Bracketed names are trimmed, so "[ Cost ]"
        // matches "Cost".
        return parsed.Any(t => t.Type == TokenData.TokenType.ColumnName && t.Value == name);
    }
}
