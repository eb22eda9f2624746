/*
 * Pairs an rmlField name with its value as two settable strings; nothing here parses or checks
 * either one.
 */
namespace MidaDor
{
    /********* Export  *******/
    /*        <rmlFields>
                  <rmlField rmlFieldName="assetPath" rmlFieldValue="INSURANCE_&amp;_RETIREMENT_EQUITY::2013d08d3"/>
                </rmlFields>*/

	public class rmlField
    {
		public string rmlFieldName {
			get;
			set;
		}
		public string rmlFieldValue {
			get;
			set;
		}
    }			
}
