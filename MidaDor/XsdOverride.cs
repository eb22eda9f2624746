/*
 * Plain holder of one override line. Its five string properties follow the order of the CSV
 * columns named below.
 */
namespace MidaDor
{
    // CSV: ParentElement,TargetElement,ElementAttributeName,Operation,Value
    public class XsdOverride
    {
        public string ParentElement { get; set; }
        public string TargetElement { get; set; }
        public string ElementAttr { get; set; }
        public string Operation { get; set; }
        public string NewValue { get; set; }
    }
}
