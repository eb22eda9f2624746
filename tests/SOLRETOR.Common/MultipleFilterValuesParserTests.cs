/*
 * Checks how a list of filter values is packed into one string, between a start and an end marker
 * with "|||" between values, and read back. A single value or none is not packed. Strings without
 * both markers pass through as a single value.
 */
using System.Collections.Generic;
using SOLRETOR.Common.Helpers;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORCommon
{
    public class MultipleFilterValuesParserTests
    {
        [Fact]
        public void BuildsDetectsParsesAndPrintsMultipleValue()
        {
            var built = MultipleFilterValuesParser.BuildMultipleValue(new List<string> { "EUR", "\"USD\"", "GBP" });

            // Values go in unchanged, their quotes included.
            Assert.Equal("@#$^@EUR|||\"USD\"|||GBP@&#%@", built);
            Assert.True(MultipleFilterValuesParser.IsMultipleValue(built));
            Assert.Equal(new[] { "EUR", "\"USD\"", "GBP" }, MultipleFilterValuesParser.ParseMultipleValue(built));
            // Each value is quoted for display, except one already in quotes, which is not quoted
            // again.
            Assert.Equal("\"EUR\",\"USD\",\"GBP\"", MultipleFilterValuesParser.MultipleValueToString(built));

            var repeated = MultipleFilterValuesParser.BuildMultipleValue(new List<string> { "USD", "EUR", "USD" });
            // Duplicates stay, in their order.
            Assert.Equal(new[] { "USD", "EUR", "USD" }, MultipleFilterValuesParser.ParseMultipleValue(repeated));
        }

        [Fact]
        public void NoneOrOneValueIsNotWrapped()
        {
            Assert.Equal(string.Empty, MultipleFilterValuesParser.BuildMultipleValue(new List<string>()));
            Assert.Equal("EUR", MultipleFilterValuesParser.BuildMultipleValue(new List<string> { "EUR" }));
        }

        [Fact]
        public void PlainValueIsLeftAsItIs()
        {
            Assert.False(MultipleFilterValuesParser.IsMultipleValue(null));
            // A start marker without an end marker is not a packed value.
            Assert.False(MultipleFilterValuesParser.IsMultipleValue("@#$^@EUR|||USD"));
            Assert.Equal(new[] { "EUR" }, MultipleFilterValuesParser.ParseMultipleValue("EUR"));
            Assert.Equal("EUR", MultipleFilterValuesParser.MultipleValueToString("EUR"));
        }

        [Fact]
        public void EmptyValuesInsideAndAtTheEndAreKept()
        {
            var parsed = MultipleFilterValuesParser.ParseMultipleValue("@#$^@EUR||||||USD|||@&#%@");

            // Six bars in a row hold an empty value between two separators, and the separator
            // before the end marker leaves one more empty value.
            Assert.Equal(new[] { "EUR", "", "USD", "" }, parsed);
        }
    }
}
