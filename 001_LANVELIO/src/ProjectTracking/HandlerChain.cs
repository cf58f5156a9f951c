using System;
using Sdl.ProjectAutomation.FileBased;

namespace ProjectTracking
{
    /// <summary>
    /// Stands for the project's identifier, FileBasedProject.GetProjectInfo().Id.
    /// </summary>
    internal static class HandlerChain
    {
        public static string Instance(FileBasedProject project)
        {
            return project.GetProjectInfo().Id.ToString();
        }

        public static string Invoke(FileBasedProject project, Func<FileBasedProject, string> member)
        {
            return member(project);
        }
    }
}
