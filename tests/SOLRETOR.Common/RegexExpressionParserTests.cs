/*
 * Checks how RegexExpressionParser finds column names in an expression. Names in square brackets
 * may hold spaces; plain names of letters, digits and underscores stand between operators.
 * Bracketed names are taken out first, so they lead the token list, and IsNameInExpression matches
 * whole names only.
 */
using System.Linq;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORCommon
{
    public class RegexExpressionParserTests
    {
        private readonly RegexExpressionParser parser = new RegexExpressionParser();

        [Fact]
        public void FindsBracketedAndPlainColumnNames()
        {
            const string expression = "[Trade Date] > Settle_Date + 2";
            var tokens = parser.Parse(expression);

            // Every token is typed as a column name.
            Assert.All(tokens, t => Assert.Equal(TokenData.TokenType.ColumnName, t.Type));
            Assert.Equal("Trade Date", tokens[0].Value);
            Assert.Contains("Settle_Date", tokens.Select(t => t.Value));
            Assert.True(parser.IsNameInExpression(expression, "Trade Date"));
            Assert.True(parser.IsNameInExpression(expression, "Settle_Date"));
            // Part of a name is not found.
            Assert.False(parser.IsNameInExpression(expression, "Settle"));
        }

        [Fact]
        public void BracketedNameIsTrimmed()
        {
            Assert.True(parser.IsNameInExpression("[ Price ] * 2", "Price"));
        }

        [Fact]
        public void BracketedNameIsRemovedWhereItIsBracketed()
        {
            var values = parser.Parse("NetPrice - [Price]").Select(t => t.Value).ToList();

            // Price comes first even though it is written last.
            Assert.Equal(new[] { "Price", "NetPrice" }, values);
            Assert.True(parser.IsNameInExpression("NetPrice - [Price]", "NetPrice"));
        }

        [Fact]
        public void NameWithSpaceIsOnlyFoundInBrackets()
        {
            Assert.False(parser.IsNameInExpression("Trade Date + 1", "Trade Date"));
        }

        [Fact]
        public void OperatorsSeparatePlainNames()
        {
            var values = parser.Parse("(Price+Fee)/FX_Rate - 2").Select(t => t.Value).ToList();

            // Parentheses and operators split the names, and a number such as 2 also becomes a
            // token.
            Assert.Equal(new[] { "Price", "Fee", "FX_Rate", "2" }, values);
        }
    }
}
