using System.Collections.Generic;

namespace LANVELIO.AI.PrimeTranslate.Models
{
	internal class PrimeAITranslateResponse
	{
		private int tokenCount;

		private List<string> translation;

		private List<string> glossary;

		public int TokenCount
		{
			get
			{
				return tokenCount;
			}
			set
			{
				tokenCount = value;
			}
		}

		public List<string> Translation
		{
			get
			{
				return translation;
			}
			set
			{
				translation = value;
			}
		}

		public List<string> Glossary
		{
			get
			{
				return glossary;
			}
			set
			{
				glossary = value;
			}
		}

		/// <summary>
		/// Both lists start empty, so a response whose JSON omits these fields still has empty
		/// lists rather than null.
		/// </summary>
		public PrimeAITranslateResponse()
		{
			translation = new List<string>();
			glossary = new List<string>();
		}
	}
}
