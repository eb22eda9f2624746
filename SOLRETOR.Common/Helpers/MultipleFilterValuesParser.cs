/*
 * Packs several filter values into one string and unpacks them again. BuildMultipleValue joins a
 * list between a header and a footer marker with a separator, and IsMultipleValue recognises such
 * a string by those markers. ParseMultipleValue splits a marked string back into a list; any other
 * input comes back as a one-item list. MultipleValueToString turns a marked string into a
 * comma-joined list of double-quoted values.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace SOLRETOR.Common.Helpers
{
    public class MultipleFilterValuesParser
    {
        const string MULTIPLE_VALUES_HEADER = "@#$^@";
        const string MULTIPLE_VALUES_FOOTER = "@&#%@";
        const string MULTIPLE_VALUES_SEPARATOR = "|||";

        public static bool IsMultipleValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // A value counts as packed only if it both starts with the header and ends with the
            // footer, so a null or empty value is never packed.
            return value.StartsWith(MULTIPLE_VALUES_HEADER) && value.EndsWith(MULTIPLE_VALUES_FOOTER);
        }

        public static List<string> ParseMultipleValue(string value)
        {
            var result = new List<string>();
            // Unpacked input, including null, is returned as a single-item list so callers can
            // always iterate the result.
            if (!IsMultipleValue(value))
            {
                result.Add(value);
                return result;
            }

            // The footer is removed before the header, and both removals are measured from the
            // original ends. For example, header + "a|||b" + footer leaves "a|||b" and yields
            // ["a", "b"].
            var parseValue = value.Remove(value.Length - MULTIPLE_VALUES_FOOTER.Length, MULTIPLE_VALUES_FOOTER.Length);
            parseValue = parseValue.Remove(0, MULTIPLE_VALUES_HEADER.Length);
            var separatorIndex = parseValue.IndexOf(MULTIPLE_VALUES_SEPARATOR);
            while (separatorIndex != -1)
            {
                var subValue = parseValue.Substring(0, separatorIndex);
                result.Add(subValue);
                parseValue = parseValue.Remove(0, separatorIndex + MULTIPLE_VALUES_SEPARATOR.Length);
                separatorIndex = parseValue.IndexOf(MULTIPLE_VALUES_SEPARATOR);
            }

            // The last piece is kept when it is non-empty or follows a separator. So "a|||" gives
            // ["a", ""], while header + footer with nothing between gives an empty list.
            if (!string.IsNullOrEmpty(parseValue) || result.Count > 0)
            {
                result.Add(parseValue);
            }

            return result;
        }

        public static string MultipleValueToString(string value)
        {
            if (!IsMultipleValue(value))
            {
                return value;
            }

            var subValues = ParseMultipleValue(value);
            var result = new StringBuilder();
            foreach (var subValue in subValues)
            {
                result.Append(EnquoteString(subValue));
                result.Append(",");
            }

            // This drops the comma appended after the last quoted value.
            result.Remove(result.Length - 1, 1);
            return result.ToString();
        }

        public static string BuildMultipleValue(List<string> valuesList)
        {
            // An empty list gives an empty string, and a single value is returned without markers.
            // Neither of these results is recognised by IsMultipleValue.
            if (valuesList.Count == 0)
            {
                return string.Empty;
            }
            if (valuesList.Count == 1)
            {
                return valuesList[0];
            }

            var result = new StringBuilder();
            result.Append(MULTIPLE_VALUES_HEADER);
            for (int i = 0; i < valuesList.Count; i++)
            {
                result.Append(valuesList[i]);
                if (i != valuesList.Count - 1)
                {
                    result.Append(MULTIPLE_VALUES_SEPARATOR);
                }
            }
            result.Append(MULTIPLE_VALUES_FOOTER);
            return result.ToString();
        }

        private static bool IsStringEnquoted(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length < 2)
            {
                return false;
            }

            // The value counts as quoted only when a double quote is both its first and its last
            // character, which is why the length check above needs at least two characters.
            return value[0] == '\"' && value[value.Length - 1] == '\"';
        }

        private static string EnquoteString(string value)
        {
            if (IsStringEnquoted(value))
            {
                return value;
            }

            // For example, a becomes "a", while a value that is already quoted is left unchanged
            // by the check above.
            return string.Format("\"{0}\"", value);
        }
    }
}
