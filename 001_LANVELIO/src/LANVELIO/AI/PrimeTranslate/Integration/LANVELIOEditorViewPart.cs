using System;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.Desktop.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using PrimeTranslateUi;

namespace LANVELIO.AI.PrimeTranslate.Integration
{
	/// <summary>
	/// Docks a single shared control at the bottom of the editor view.
	/// </summary>
	[ViewPart(Id = "LANVELIO_PRIMETRANS_EDITORPANE", Name = "LANVELIO_PRIMETRANS_EDITORPANE_Name", Description = "LANVELIO_PRIMETRANS_EDITORPANE_Desc", Icon = "chatgpt")]
	[ViewPartLayout(typeof(EditorController), Dock = DockType.Bottom, Height = 300, Width = 1000)]
	internal class LANVELIOEditorViewPart : AbstractViewPartController
	{
		private readonly static global::System.Lazy<PrimeTranslateControl> _control;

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
			Composition.AppState.EnsureInitialized();
		}
		/// <summary>
		/// The Lazy instance is created once per process. It builds the control on the first
		/// GetContentControl call, and its default thread-safe mode ensures only one control is
		/// ever created.
		/// </summary>
		static LANVELIOEditorViewPart()
		{
			// This is intended to be the only place to configure the object.
			_control = new global::System.Lazy<PrimeTranslateControl>(() => new PrimeTranslateControl());
		}
	}
}
