/*
 * Holds one source and target string pair, read and written through getter and setter methods.
 */
namespace TextPairs
{
    internal class TextPair
    {
        private string source;

        private string target;

        public string GetSource()
        {
            return this.source;
        }

        public void SetSource(string value)
        {
            this.source = value;
        }

        public string GetTarget()
        {
            return this.target;
        }

        public void SetTarget(string value)
        {
            this.target = value;
        }

        /// <summary>
        /// Both values are stored through the setters without checks, so either may be null.
        /// </summary>
        public TextPair(string source, string target)
        {
            this.SetSource(source);
            this.SetTarget(target);
        }
    }
}
