using System.Text;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// Writes recognised numbers in the number format of the target language.
    /// </summary>
    public static class NumberTransformer
    {
        /// <summary>
        /// Rewrites the number part of a grouped or ungrouped hit with the target's decimal symbol
        /// and grouping character; sign, currency and the text after the number stay as they are.
        /// A grouped source number is grouped in the target unless the target has NoGrouping (or
        /// no grouping character); an ungrouped one is grouped only when the target has
        /// ForceGrouping. Other hit types are left unchanged.
        /// </summary>
        public static void TransformNumberInHit(NumberHit hit, ImmersiveNumberSettings settings)
        {
            if (!hit.IsReallyNumber())
                return;

            NumberStructure structure = hit.NumberStructure;
            bool group = settings.GroupingChar != '\0' && !settings.NoGrouping
                && (structure.OriginalGroupType == NumberHit.NumberType.Grouped || settings.ForceGrouping);

            StringBuilder number = new StringBuilder();
            string digits = structure.Numbers;
            for (int i = 0; i < digits.Length; i++)
            {
                if (group && i > 0 && (digits.Length - i) % 3 == 0)
                    number.Append(settings.GroupingChar);
                number.Append(digits[i]);
            }
            if (!string.IsNullOrEmpty(structure.DecimalPart))
                number.Append(settings.DecimalSymbol).Append(structure.DecimalPart);

            string targetText = hit.GetText2.FinalView.PlainText;
            int numberPos = targetText.IndexOf(hit.TargetNumberPart);
            if (numberPos < 0)
                return;
            string newNumber = number.ToString();
            hit.SetTargetText(targetText.Substring(0, numberPos) + newNumber + targetText.Substring(numberPos + hit.TargetNumberPart.Length), newNumber);
        }
    }
}
