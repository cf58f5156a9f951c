/*
 * Lists kinds of regular-expression pattern; DateTypes and TimeTypes reuse the DatePatterns and
 * TimePatterns values.
 */
using IxlaRen;
using IxlaRen.AutoTranslators;

namespace IxlaRen.AutoTranslators
{
	#region Auxiliary classes
	public enum AutoTransRegExprTypes
	{
		DatePatterns,
		TimePatterns,
		Unknown,
		Numbers,
		ScientificNumbers,
		DateTypes = DatePatterns,
		TimeTypes = TimePatterns
	}
	#endregion
}
