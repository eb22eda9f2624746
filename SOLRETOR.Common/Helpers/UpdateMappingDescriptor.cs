/*
 * Immutable record of how one synchronization mapping is applied. It holds a position, a cleaning
 * type, the mapped row, the source field and a custom bucket ID. Every property is set once in the
 * constructor. The position and bucket ID are nullable, so either may be absent.
 */
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Common.Helpers
{
    public class UpdateMappingDescriptor
    {
        public int? PositionId { get; private set; }
        public int? GlobalCustomBucketID { get; private set; }
        public SynchronizationMappingCleaningType CleaningType { get; private set; }
        public string MappedRow { get; private set; }
        public string SourceField { get; private set; }

        public UpdateMappingDescriptor(int? positionID, SynchronizationMappingCleaningType cleaningType, string mappedRow, string sourceField, int? globalCustomBucketID)
        {
            PositionId = positionID;
            CleaningType = cleaningType;
            MappedRow = mappedRow;
            SourceField = sourceField;
            GlobalCustomBucketID = globalCustomBucketID;
        }
    }
}
