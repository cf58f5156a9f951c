namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// The parts of a recognised number: its integer digits (group separators removed for
    /// grouped numbers), decimal digits, sign, currency symbol before it and the text after it.
    /// </summary>
    public class NumberStructure
    {
        public string Numbers { get; private set; }
        public string DecimalPart { get; private set; }
        public char Sign { get; private set; }
        /// <summary>
        /// The currency or other symbol before the number, 0 if there is none.
        /// </summary>
        public char Currency { get; private set; }
        public string AfterNumber { get; private set; }
        public NumberHit.NumberType OriginalGroupType { get; set; }

        public NumberStructure(string numbers, string decPart, char sign, char preSign, string after, NumberHit.NumberType type)
        {
            Numbers = numbers;
            DecimalPart = decPart;
            Sign = sign;
            Currency = preSign;
            AfterNumber = after;
            OriginalGroupType = type;
        }
    }
}
