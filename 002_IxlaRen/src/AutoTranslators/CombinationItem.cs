/*
 * Pairs a source string with a target string, both set by the constructor.
 */
namespace IxlaRen.AutoTranslators
{
    public class CombinationItem
    {
		public string Source;
		public string Target;
		
        public CombinationItem(string source, string target)
		{
			Source = source;
			Target = target;
		}
    }
}
