/*
 * Holds six boolean editor settings behind public getters and setters, with no logic of its own;
 * every flag starts false because the constructor assigns nothing.
 */
using System.Runtime.CompilerServices;

namespace LANVELIO.AI.PrimeTranslate.Integration
{
    public class EditorOptions
    {
		private bool ignoreLocked;

		private bool ignoreReviewed;

		private bool ignoreExactMatches;

		private bool autoRun;

		private bool autoApply;

		/// <summary>
		/// Auto-implemented, unlike the other five flags, which read and write private fields;
		/// callers see the same get and set behaviour either way.
		/// </summary>
		public bool ProofreadMode
		{
			get;
			set;
		}

		public bool IgnoreLocked
		{
			get
			{
				return this.ignoreLocked;
			}
			set
			{
				this.ignoreLocked = value;
			}
		}

		public bool IgnoreReviewed
		{
			get
			{
				return this.ignoreReviewed;
			}
			set
			{
				this.ignoreReviewed = value;
			}
		}

		public bool IgnoreExactMatches
		{
			get
			{
				return this.ignoreExactMatches;
			}
			set
			{
				this.ignoreExactMatches = value;
			}
		}

		public bool AutoRun
		{
			get
			{
				return this.autoRun;
			}
			set
			{
				this.autoRun = value;
			}
		}

		public bool AutoApply
		{
			get
			{
				return this.autoApply;
			}
			set
			{
				this.autoApply = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EditorOptions()
		{
		}
	}
}
