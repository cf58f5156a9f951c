using System;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.Desktop.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Networking;
using Diagnostics;
using Translation.WebPanel;

namespace LANVELIO.AI.PrimeTranslate.Integration
{
	/// <summary>
	/// Docks at the bottom of the files view, 600 high and at least 500.
	/// </summary>
	[ViewPart(Id = "LANVELIO.AI.PrimeTranslate.ViewPart", Name = "LANVELIO_AI_PrimeTranslate_FilesView", Description = "LANVELIO_AI_PrimeTranslate_FilesView_Desc", Icon = "chatgpt")]
    [ViewPartLayout(typeof(FilesController), Dock = DockType.Bottom, Height = 600, MinHeight = 500)]
    internal class LANVELIOViewPart : AbstractViewPartController
    {
		/// <summary>
		/// This field is shared by all instances and is assigned only in the static constructor.
		/// The control is built on first use.
		/// </summary>
		private static Lazy<WebPanelControl> _control;

		private ILogger _logger;

		private IProjectEventSource _projectContext;

		/// <summary>
		/// Overrides the base class to provide the control that should be hosted by the view part.
		/// </summary>
		/// <returns>The control that should be hosted by the view part.</returns>
		protected override Sdl.Desktop.IntegrationApi.Interfaces.IUIControl GetContentControl()
		{
			return _control.Value;
		}

		/// <summary>
		/// Overrides the base class to provide a method called immediately after the view
		/// part controller is instantiated by the SDL Trados Studio workspace.
		/// Use it to perform any plug-in-specific initialization
		/// </summary>
		protected override void Initialize()
		{
			// The logger and project source are taken from their Current instances when the
			// workspace creates this controller.
			Composition.AppState.EnsureInitialized();
			this._logger = Composition.AppState.Logger();
			this._projectContext = Composition.AppState.ProjectEvents();
			this._logger.LogInfo("LANVELIO AI PrimeTranslate plugin initialized.");
		}
		/// <summary>
		/// Static constructor to configure the <see cref="LANVELIOViewPart"/> object.
		/// </summary>
		static LANVELIOViewPart()
		{
			// This is intended to be the only place to configure the object.
			_control = new Lazy<WebPanelControl>(() => new WebPanelControl());
		}
	}
}
