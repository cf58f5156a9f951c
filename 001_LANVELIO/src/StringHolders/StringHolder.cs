/*
 * Holds one mutable string in Text, backed by a private field that starts null.
 */
#nullable disable
namespace StringHolders
{
  internal class StringHolder
  {
    private string _text;

    public string Text
    {
      get => this._text;
      set => this._text = value;
    }

    public StringHolder()
    {
    }
  }
}
