/*
 * Mapping file format versions, with an explicit invalid marker.
 */
namespace SOLRETOR.Data.Enums
{
    public enum MappingFileFormatVersionID
    {
        Version1,
        Version2,

        /// <summary>
        /// Set to -1 so it lies outside the zero-based values of the real versions.
        /// </summary>
        WrongValue = -1
    }
}
