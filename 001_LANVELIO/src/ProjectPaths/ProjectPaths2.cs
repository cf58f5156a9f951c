/*
 * Builds the paths where per-project data is kept, each inside a "LANVELIO AI" folder in the
 * project's local folder, plus one jobs file in the machine-wide application-data folder. Each
 * project-based path goes through GetAppDataFolder, which creates that folder if it is missing, so
 * a caller can write to the returned path at once. The files themselves are not created here.
 */
using System;
using System.IO;

using Sdl.ProjectAutomation.Core;

namespace ProjectPaths
{
    internal static class ProjectPaths2
    {
        public static string GetProjectFolder(IProject project)
        {
            // A null project fails here, before any folder is touched, and every project-based
            // method below reaches this check.
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            return project.GetProjectInfo().LocalProjectFolder;
        }

        public static string GetAppDataFolder(IProject project)
        {
            string folder = Path.Combine(GetProjectFolder(project), "LANVELIO AI");
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return folder;
        }

        public static string GetQaDataPath(IProject project)
        {
            return Path.Combine(GetAppDataFolder(project), "qadata.json");
        }

        public static string GetGlossaryUsedPath(IProject project)
        {
            return System.IO.Path.Combine(GetAppDataFolder(project), "glossaryused.json");
        }

        public static string GetUserConfirmedTmPath(IProject project, string suffix)
        {
            // The suffix goes into the name as given; for example, "en-US" gives
            // userconfirmed-en-US.sdltm.
            return System.IO.Path.Combine(GetAppDataFolder(project), "userconfirmed-" + suffix + ".sdltm");
        }

        public static string GetPseudoTmPath(IProject project)
        {
            return System.IO.Path.Combine(GetAppDataFolder(project), "pseudotm.sdltm");
        }

        public static string GetBilJobsPath()
        {
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // Joining with the separator by hand gives the same folder path that Path.Combine
            // would.
            folder = folder + System.IO.Path.DirectorySeparatorChar.ToString() + "LANVELIO AI";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return System.IO.Path.Combine(folder, "biljobs.json");
        }

        public static string GetModTrackingsPath(IProject project, string fileId, System.Globalization.CultureInfo culture)
        {
            // The name depends on the culture name; for example, de-DE gives
            // modtrackings_de-DE.drfs.
            return System.IO.Path.Combine(GetAppDataFolder(project), "modtrackings_" + culture.Name + ".drfs");
        }
    }
}
