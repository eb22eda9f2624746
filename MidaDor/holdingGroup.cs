namespace MidaDor
{
    /********* Export  *******/
    /*      <holdingGroups>
                  <holdingGroup holdingGroupName="Group#0">
                    <customBuckets>
                      <customBucket customDimensionName="bimPlanStrategyShortName" customBucketValue="BIM"/>
                      <customBucket customDimensionName="CurrencyCode" customBucketValue="USD"/>
                    </customBuckets>
                  </holdingGroup>
                </holdingGroups>*/

	public class holdingGroup
	{
		/// <summary>
		/// This array is a public field with no initializer, so it is null until assigned; check
		/// before iterating.
		/// </summary>
		public customBucket[] customBuckets;
		public string holdingGroupName {
			get;
			set;
		}
	}


	
		
}
