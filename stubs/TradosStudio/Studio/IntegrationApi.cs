// Stand-in for the Trados Studio SDK assembly Sdl.TranslationStudioAutomation.IntegrationApi: the running
// Studio application with its projects, files and editor controllers, the documents open in the editor and
// the editor's display filters. The host (examples/StudioHost) drives it:
//   ProjectsController.Open(folder)       opens a project and makes it current (CurrentProjectChanged)
//   EditorController.Open(projectFile)    opens a target file in the editor and activates it (ActiveDocumentChanged)
//   StudioDocument.ConfirmSegment(id, ..) activates the segment (ActiveSegmentContentIsReady), sets its target and
//                                         confirmation level, saves the file (SegmentsConfirmationLevelChanged)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sdl.Core.Globalization;
using Sdl.Desktop.IntegrationApi;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi.DisplayFilters;

namespace Sdl.TranslationStudioAutomation.IntegrationApi.Internal
{
    /// <summary>The Studio application: it holds the projects, files and editor controllers.</summary>
    public class SdlTradosStudioApplication : AbstractApplication
    {
        public SdlTradosStudioApplication()
        {
            RegisterController(new ProjectsController());
            RegisterController(new FilesController());
            RegisterController(new EditorController());
        }
    }
}

namespace Sdl.TranslationStudioAutomation.IntegrationApi
{
    public class ProjectsController
    {
        private readonly List<FileBasedProject> openProjects = new List<FileBasedProject>();

        public FileBasedProject CurrentProject { get; private set; }

        public event EventHandler CurrentProjectChanged;

        /// <summary>Opens the project in the folder (or the .sdlproj file given) and makes it the current project.</summary>
        public FileBasedProject Open(string projectFolderOrFile)
        {
            var project = new FileBasedProject(projectFolderOrFile);
            var open = openProjects.FirstOrDefault(p => string.Equals(p.FilePath, project.FilePath, StringComparison.OrdinalIgnoreCase));
            if (open == null)
                openProjects.Add(open = project);
            Activate(open);
            return open;
        }

        /// <summary>Makes the project current; null leaves no current project.</summary>
        public void Activate(FileBasedProject project)
        {
            if (ReferenceEquals(project, CurrentProject))
                return;
            CurrentProject = project;
            CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The Files view; view parts are placed in it by type.</summary>
    public class FilesController
    {
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(IStudioDocument document)
        {
            Document = document;
        }

        public IStudioDocument Document { get; }
    }

    public class EditorController
    {
        private readonly List<IStudioDocument> documents = new List<IStudioDocument>();

        public IStudioDocument ActiveDocument { get; private set; }

        public IEnumerable<IStudioDocument> GetDocuments() => documents.ToList();

        public event EventHandler<DocumentEventArgs> ActiveDocumentChanged;

        public event EventHandler<DocumentEventArgs> Closed;

        /// <summary>Opens a project file (a target .sdlxliff of the project) in the editor and activates it.</summary>
        public IStudioDocument Open(IProject project, ProjectFile file)
        {
            var document = documents.FirstOrDefault(d => d.ActiveFile.Id == file.Id);
            if (document == null)
                documents.Add(document = new StudioDocument(project, file));
            Activate(document);
            return document;
        }

        public void Activate(IStudioDocument document)
        {
            if (ReferenceEquals(document, ActiveDocument))
                return;
            ActiveDocument = document;
            ActiveDocumentChanged?.Invoke(this, new DocumentEventArgs(document));
        }

        /// <summary>Closes the document; if it was active, the last other open document (or none) becomes active.</summary>
        public void Close(IStudioDocument document)
        {
            if (!documents.Remove(document))
                return;
            Closed?.Invoke(this, new DocumentEventArgs(document));
            if (ReferenceEquals(document, ActiveDocument))
            {
                ActiveDocument = null;
                Activate(documents.LastOrDefault());
                if (ActiveDocument == null)
                    ActiveDocumentChanged?.Invoke(this, new DocumentEventArgs(null));
            }
        }
    }

    /// <summary>A file open in the editor.</summary>
    public interface IStudioDocument
    {
        IProject Project { get; }
        ProjectFile ActiveFile { get; }
        IFileProperties ActiveFileProperties { get; }
        IEnumerable<ISegmentPair> SegmentPairs { get; }
        ISegmentPair ActiveSegmentPair { get; }
        IDocumentItemFactory ItemFactory { get; }

        /// <summary>The segment pairs the active display filter shows (all of them without a filter).</summary>
        IEnumerable<ISegmentPair> FilteredSegmentPairs { get; }

        event EventHandler ActiveSegmentContentIsReady;
        event EventHandler SegmentsConfirmationLevelChanged;

        void SetActiveSegmentPair(string segmentId);
        void SetActiveFilter(IDisplayFilter filter);

        /// <summary>Writes the document to its file.</summary>
        void Save();
    }

    public class StudioDocument : IStudioDocument
    {
        private readonly BilingualDocument document;
        private IDisplayFilter filter;

        public StudioDocument(IProject project, ProjectFile file)
        {
            Project = project;
            ActiveFile = file;
            document = BilingualDocument.Load(file.LocalFilePath);
        }

        public IProject Project { get; }
        public ProjectFile ActiveFile { get; }
        public IFileProperties ActiveFileProperties => ActiveSegmentFile?.Properties ?? document.Files.First().Properties;
        public IEnumerable<ISegmentPair> SegmentPairs => document.SegmentPairs;
        public ISegmentPair ActiveSegmentPair { get; private set; }
        public IDocumentItemFactory ItemFactory { get; } = new DocumentItemFactory();

        public IEnumerable<ISegmentPair> FilteredSegmentPairs =>
            filter == null ? SegmentPairs : SegmentPairs.Where(pair => filter.EvaluateRow(new DisplayFilterRowInfo(pair)));

        public event EventHandler ActiveSegmentContentIsReady;
        public event EventHandler SegmentsConfirmationLevelChanged;

        private BilingualFileSection ActiveSegmentFile =>
            ActiveSegmentPair == null ? null : document.Files.FirstOrDefault(file => file.SegmentPairs.Any(pair => pair.Properties == ActiveSegmentPair.Properties));

        public void SetActiveSegmentPair(string segmentId)
        {
            var pair = SegmentPairs.FirstOrDefault(p => p.Properties.Id.Id == segmentId)
                ?? throw new ArgumentException("The document has no segment " + segmentId + ".", nameof(segmentId));
            if (ActiveSegmentPair != null && ActiveSegmentPair.Properties == pair.Properties)
                return;
            ActiveSegmentPair = pair;
            ActiveSegmentContentIsReady?.Invoke(this, EventArgs.Empty);
        }

        public void SetActiveFilter(IDisplayFilter filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// Confirms a segment as a translator does: activates it, replaces its target by the given text (null keeps
        /// the target), sets the confirmation level, saves the file and raises SegmentsConfirmationLevelChanged.
        /// </summary>
        public void ConfirmSegment(string segmentId, string targetText, ConfirmationLevel level = ConfirmationLevel.Translated)
        {
            SetActiveSegmentPair(segmentId);
            if (targetText != null)
            {
                ActiveSegmentPair.Target.Clear();
                ActiveSegmentPair.Target.Add(ItemFactory.CreateText(ItemFactory.PropertiesFactory.CreateTextProperties(targetText)));
                ActiveSegmentPair.Properties.TranslationOrigin = new TranslationOrigin { OriginType = "interactive" };
            }
            ActiveSegmentPair.Properties.ConfirmationLevel = level;
            Save();
            SegmentsConfirmationLevelChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Save() => document.Save(ActiveFile.LocalFilePath);
    }

    internal class DisplayFilterRowInfo : IDisplayFilterRowInfo
    {
        public DisplayFilterRowInfo(ISegmentPair segmentPair)
        {
            SegmentPair = segmentPair;
        }

        public bool IsSegment => SegmentPair != null;
        public ISegmentPair SegmentPair { get; }
    }
}

namespace Sdl.TranslationStudioAutomation.IntegrationApi.DisplayFilters
{
    /// <summary>A row of the editor: a segment pair, or a structure row without one.</summary>
    public interface IDisplayFilterRowInfo
    {
        bool IsSegment { get; }
        ISegmentPair SegmentPair { get; }
    }

    /// <summary>Decides which editor rows are shown.</summary>
    public interface IDisplayFilter
    {
        bool EvaluateRow(IDisplayFilterRowInfo rowInfo);
    }
}
