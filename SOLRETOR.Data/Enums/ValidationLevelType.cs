/*
 * How a validation finding is treated; IsIgnored is zero and the default.
 */
namespace SOLRETOR.Data.Enums
{
    public enum ValidationLevelType
    {
        IsIgnored,
        IsError,
        IsWarning
    }
}
