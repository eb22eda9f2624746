/*
 * Holds descriptive portfolio values as plain strings, including NAV and AsOfDate, with no parsing
 * or validation.
 */
namespace MidaDor
{
    public class PortfolioInfo
    {
		public string portfolioName {
			get;
			set;
		}
		public string blendName {
			get;
			set;
		}
		public string currency {
			get;
			set;
		}
		public string benchmarkName {
			get;
			set;
		}
		public string benchmarkID {
			get;
			set;
		}
		public string NAV {
			get;
			set;
		}
		public string AsOfDate {
			get;
			set;
		}
		
		
	}
}
