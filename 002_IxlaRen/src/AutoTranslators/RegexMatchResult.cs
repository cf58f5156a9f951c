/*
 * Holds the details of one regex match as public fields set by the constructor. Start, length and
 * bracket index are ushort, so each must lie between 0 and 65535.
 */
namespace IxlaRen.AutoTranslators
{
  public class RegexMatchResult
  {
    public bool IsCLType;
	public bool IsNegative;
    public string Name;
    public string GroupName;
    public ushort BracketIndexInRule;
    public ushort MatchStartIndex;
    public ushort MatchLength;
    /// <summary>
    /// False when GroupName is null or empty.
    /// </summary>
    public bool HasGroupName { get { return !string.IsNullOrEmpty(GroupName); } }

	public RegexMatchResult(bool type, string name, string groupName, ushort bracketIndexInRule, ushort matchStartIndex, ushort matchLength, bool isNegative)
    {
      IsCLType = type;
      Name = name;
      BracketIndexInRule = bracketIndexInRule;
      MatchStartIndex = matchStartIndex;
      MatchLength = matchLength;
      GroupName = groupName;
	  IsNegative = isNegative;
	}
  }
}
