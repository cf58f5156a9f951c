/*
 * Bundles an AIConfig, an EditorOptions and a string token into one internal object whose
 * constructor fills all three, so a new instance starts with no null members, though the setters
 * accept any value later.
 */
using LANVELIO.AI.PrimeTranslate.Models;

namespace LANVELIO.AI.PrimeTranslate.Integration
{
	internal sealed class EditorUserSettingsPayload
    {
		private AIConfig aiConfiguration;

		private EditorOptions options;

		private string profileSyncToken;

		public AIConfig AIConfiguration
		{
			get
			{
				return this.aiConfiguration;
			}
			set
			{
				this.aiConfiguration = value;
			}
		}

		public EditorOptions Options
		{
			get
			{
				return this.options;
			}
			set
			{
				this.options = value;
			}
		}

		public string ProfileSyncToken
		{
			get
			{
				return this.profileSyncToken;
			}
			set
			{
				this.profileSyncToken = value;
			}
		}

		public EditorUserSettingsPayload()
		{
			this.AIConfiguration = new AIConfig();
			this.Options = new EditorOptions();
			// Every new instance gets this same fixed token until a caller replaces it.
			this.ProfileSyncToken = "4832cb3345c57d27b1c914fad7d9b0abcc4adf9e3f7c8fcd";
		}
	}
}
