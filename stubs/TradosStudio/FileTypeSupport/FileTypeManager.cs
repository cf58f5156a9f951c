// Stand-in for the Trados Studio SDK assembly Sdl.FileTypeSupport.Framework.Core.Utilities (IntegrationApi):
// the file-type manager whose converter reads a bilingual .sdlxliff, runs the added content processors over
// it and writes the result to the output path when anything changed.
using System;
using System.Collections.Generic;
using System.IO;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core;
using Sdl.FileTypeSupport.Framework.IntegrationApi;

namespace Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi
{
    public class DefaultFileTypeManager : IFileTypeManager
    {
        /// <summary>The stand-in knows one file type, its .sdlxliff, so the flag (use the installed file types) changes nothing.</summary>
        public static IFileTypeManager CreateInstance(bool useInstalledFileTypes) => new DefaultFileTypeManager();

        public IMultiFileConverter GetConverterToDefaultBilingual(string inputFilePath, string outputFilePath, EventHandler<MessageEventArgs> message)
        {
            return new BilingualFileConverter(inputFilePath, outputFilePath, message);
        }
    }

    internal class BilingualFileConverter : IMultiFileConverter
    {
        private readonly string inputFilePath;
        private readonly string outputFilePath;
        private readonly EventHandler<MessageEventArgs> message;
        private readonly List<IBilingualContentProcessor> processors = new List<IBilingualContentProcessor>();
        private readonly DocumentItemFactory itemFactory = new DocumentItemFactory();

        public BilingualFileConverter(string inputFilePath, string outputFilePath, EventHandler<MessageEventArgs> message)
        {
            this.inputFilePath = inputFilePath;
            this.outputFilePath = outputFilePath ?? inputFilePath;
            this.message = message;
        }

        /// <summary>Processors form a chain in the order added: each one's Output is the next.</summary>
        public void AddBilingualProcessor(IBilingualContentProcessor processor)
        {
            processor.ItemFactory = itemFactory;
            if (processors.Count > 0)
                processors[processors.Count - 1].Output = processor;
            processors.Add(processor);
        }

        public void Parse()
        {
            var document = BilingualDocument.Load(inputFilePath);
            foreach (var note in document.Messages)
                message?.Invoke(this, new MessageEventArgs(inputFilePath, note));
            string before = document.ToXml().ToString();
            if (processors.Count > 0)
            {
                var first = processors[0];
                foreach (var file in document.Files)
                {
                    first.SetFileProperties(file.Properties);
                    foreach (var unit in file.ParagraphUnits)
                        first.ProcessParagraphUnit(unit);
                    first.FileComplete();
                }
            }
            bool samePath = string.Equals(Path.GetFullPath(inputFilePath), Path.GetFullPath(outputFilePath), StringComparison.OrdinalIgnoreCase);
            if (!samePath || document.ToXml().ToString() != before)
                document.Save(outputFilePath);
        }
    }
}
