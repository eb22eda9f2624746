/// <summary>
/// A token found in an expression by an expression parser
/// </summary>
public class TokenData
{
    /// <summary>
    /// ColumnName is the only kind, so every parsed token uses it.
    /// </summary>
    public enum TokenType
    {
        ColumnName
    }

    public TokenType Type { get; private set; }
    public string Value { get; private set; }

    public TokenData(TokenType type, string value)
    {
        Type = type;
        Value = value;
    }
}
