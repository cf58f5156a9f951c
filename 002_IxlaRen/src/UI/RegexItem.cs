/*
 * Holds a regular expression with its label, and ToString returns that label.
 */
namespace IxlaRen.UI
{
    public class RegexItem
    {
        public string DisplayText { get; set; }
        public string Expression { get; set; }

        /// <summary>
        /// The constructor leaves this null until a caller assigns it.
        /// </summary>
        public string Mnemonic { get; set; }


        public RegexItem(string disptxt, string exp)
        {
            this.DisplayText = disptxt;
            this.Expression = exp;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
