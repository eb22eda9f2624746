/*
 * Pairs a custom dimension name with its bucket value, both kept as strings.
 */
namespace MidaDor
{
    // <customBucket customDimensionName="CurrencyCode" customBucketValue="USD" />

    public class customBucket
    {
        public string customDimensionName {
			get;
			set;
		}
		public string customBucketValue { 
			get;
			set;
		}
    }
}
