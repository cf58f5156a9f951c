/*
 * Exposes the current project with its id and name, and lets callers add or remove project-changed
 * handlers that receive PairEventArgs; removal detaches a handler only when given the same
 * delegate.
 */
using Sdl.ProjectAutomation.Core;
using System;
using Events;

namespace Networking
{
    internal interface IProjectEventSource
    {
        IProject GetProject();

        string GetProjectId();
        
        string GetProjectName();

        void AddProjectChangedHandler(EventHandler<PairEventArgs> handler);

        void RemoveProjectChangedHandler(EventHandler<PairEventArgs> handler);
    }
}
