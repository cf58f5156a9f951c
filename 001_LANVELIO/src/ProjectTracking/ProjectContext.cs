/*
 * Follows the host's current project, caching its file path and ID, and raises a pair event
 * carrying the old and new IDs when the ID changes. The constructor subscribes to the controller's
 * change notice and fills the cache; if no controller is found, nothing is subscribed and every
 * getter returns null.
 */
using Events;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using System;
using System.Collections.Generic;

namespace ProjectTracking
{
	internal class ProjectContext : Networking.IProjectEventSource
	{
		private readonly Sdl.TranslationStudioAutomation.IntegrationApi.ProjectsController projectsController;

		private string projectPath;

		private string projectId;

		private System.EventHandler<Events.PairEventArgs> projectChanged;

		public ProjectContext()
		{
			this.projectsController = Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<Sdl.TranslationStudioAutomation.IntegrationApi.ProjectsController>();
			if (this.projectsController != null)
			{
				this.projectsController.CurrentProjectChanged += new System.EventHandler(this.OnCurrentProjectChanged);
				this.RefreshCachedIdentifiers();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Sdl.ProjectAutomation.Core.IProject GetProject()
		{
			return this.projectsController?.CurrentProject;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetProjectId()
		{
			return this.projectId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetProjectName()
		{
			return this.projectPath;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void AddProjectChangedHandler(System.EventHandler<Events.PairEventArgs> handler)
		{
			// Lock-free add: combine onto a snapshot and publish it only if the field still holds
			// that snapshot; otherwise CompareExchange returns the newer value and the loop
			// retries with it.
			System.EventHandler<Events.PairEventArgs> current = this.projectChanged;
			System.EventHandler<Events.PairEventArgs> expected;
			do
			{
				expected = current;
				System.EventHandler<Events.PairEventArgs> combined = (System.EventHandler<Events.PairEventArgs>)System.Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange<System.EventHandler<Events.PairEventArgs>>(ref this.projectChanged, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveProjectChangedHandler(System.EventHandler<Events.PairEventArgs> handler)
		{
			System.EventHandler<Events.PairEventArgs> current = this.projectChanged;
			System.EventHandler<Events.PairEventArgs> expected;
			do
			{
				expected = current;
				// Same retry scheme as adding; Delegate.Remove of a handler not in the list
				// returns the list unchanged.
				System.EventHandler<Events.PairEventArgs> remaining = (System.EventHandler<Events.PairEventArgs>)System.Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange<System.EventHandler<Events.PairEventArgs>>(ref this.projectChanged, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		private void OnCurrentProjectChanged(object sender, System.EventArgs args)
		{
			string previousId = this.projectId;
			this.RefreshCachedIdentifiers();
			string currentId = this.projectId;
			// Case is ignored, so "abc" to "ABC" raises nothing; opening a project (null to an ID)
			// and closing one (an ID to null) both raise the event.
			if (!string.Equals(previousId, currentId, System.StringComparison.OrdinalIgnoreCase))
			{
				// The null-conditional reads the field once, so a handler removed concurrently
				// cannot leave a null to call.
				this.projectChanged?.Invoke(this, new Events.PairEventArgs(previousId, currentId));
			}
		}

		private void RefreshCachedIdentifiers()
		{
			// Cleared first so that, with no current project, both stay null rather than keeping
			// the previous project's values.
			this.projectPath = null;
			this.projectId = null;
			Sdl.ProjectAutomation.FileBased.FileBasedProject project = this.projectsController?.CurrentProject;
			if (project != null)
			{
				this.projectPath = project.FilePath;
				this.projectId = project.GetProjectInfo().Id.ToString();
			}
		}
	}
}
