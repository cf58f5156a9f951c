/*
 * Holds a termbase's path and display options, round-trips them through XML, and maps between the
 * path and the terminology provider's URI. GetProviderUri prefixes the scheme to a server address
 * or a file URI. The static helpers undo that: they strip the scheme and cut off the termbase name
 * that follows the last path separator. CreatePath builds Path back from such a URI, and GetId
 * turns the stripped address into a lower-case key. The constant strings are static and set once
 * by the static constructor before any member uses them.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LANVELIO.AI.PrimeTranslate.Services.Terms
{
    public class TermbaseSettings
    {
        /// <summary>
        /// Text put in front of every provider URI; GetProviderUri adds it and
        /// RemoveTerminologyProviderUriScheme removes it.
        /// </summary>
        private static readonly string TerminologyProviderUriScheme;
        /// <summary>
        /// Splits a server address from the termbase name; CreatePath appends it,
        /// RemoveTermbaseName cuts at its last occurrence.
        /// </summary>
        private static readonly string TerminologyProviderPathSeparator;
        private static readonly string TerminologyProviderLocalFileUriScheme;
        private static readonly string TerminologyProviderHttpHeader;
        private static readonly string TerminologyProviderHttpUriScheme;
        /// <summary>
        /// GetId returns this in place of a real address when Path is empty.
        /// </summary>
        private static readonly string TerminologyProviderLegacyHash;
        private string path;
        private bool isOpen;
        private int filter;
        private bool filterHighlight;
        private int layout;
        /// <summary>
        /// Set by CreatePath from whether the URI is a file URI; GetProviderUri looks only at Path.
        /// </summary>
        private bool local;
        private bool isCustom;

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                isOpen = value;
            }
        }
        public int Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }
        public bool FilterHighlight
        {
            get
            {
                return filterHighlight;
            }
            set
            {
                filterHighlight = value;
            }
        }
        public int Layout
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
            }
        }
        public bool Local
        {
            get
            {
                return local;
            }
            set
            {
                local = value;
            }
        }
        public bool IsCustom
        {
            get
            {
                return isCustom;
            }
            set
            {
                isCustom = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes the public read/write properties of the runtime type; the static
        /// strings are not part of the output.
        /// </summary>
        public string ToXml()
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(GetType());
            StringWriter stringWriter = new StringWriter();
            xmlSerializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Reads XML written by ToXml; malformed input makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static TermbaseSettings FromXml(string xml)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TermbaseSettings));
            StringReader textReader = new StringReader(xml);
            return (TermbaseSettings)xmlSerializer.Deserialize(textReader);
        }

        /// <summary>
        /// The terminology provider's URI: "sdltb." before the file URI of a local termbase, or
        /// before the server address of one on a server.
        /// </summary>
        public Uri GetProviderUri()
        {
            // A prefix test for "http", so an "https" address also counts as remote.
            bool remote = Path.StartsWith(TerminologyProviderHttpHeader, StringComparison.OrdinalIgnoreCase);
            string location = remote || Path.StartsWith(TerminologyProviderLocalFileUriScheme, StringComparison.OrdinalIgnoreCase)
                ? Path
                : new Uri(System.IO.Path.GetFullPath(Path)).AbsoluteUri;
            return new Uri(TerminologyProviderUriScheme + location);
        }

        public Uri GetProviderUnqualifiedUri()
        {
            return GetProviderUnqualifiedUri(GetProviderUri());
        }

        /// <summary>
        /// Strips the scheme and then the termbase name, working on OriginalString so the separator
        /// text reaches RemoveTermbaseName as written.
        /// </summary>
        public static Uri GetProviderUnqualifiedUri(Uri uri)
        {
            return new Uri(RemoveTermbaseName(RemoveTerminologyProviderUriScheme(uri).OriginalString));
        }

        public static Uri GetProviderUriWithoutTermbaseName(Uri uri)
        {
            return new Uri(RemoveTermbaseName(uri.OriginalString));
        }

        private static string RemoveTermbaseName(string originalUri)
        {
            // Ordinal search for the last separator, so only the text after the final one is
            // dropped; without a separator the URI is returned whole.
            int separatorIndex = originalUri.LastIndexOf(TerminologyProviderPathSeparator, StringComparison.Ordinal);
            if (separatorIndex < 0)
            {
                return originalUri;
            }

            return originalUri.Substring(0, separatorIndex);
        }

        public static Uri RemoveTerminologyProviderUriScheme(Uri uri)
        {
            // Replace drops the scheme text wherever it occurs, and Trim removes surrounding
            // whitespace before the string is parsed again.
            return new Uri(uri.OriginalString.Replace(TerminologyProviderUriScheme, string.Empty).Trim());
        }

        /// <summary>
        /// The termbase's address without scheme prefix and name, in lower case; settings without
        /// a path keep the legacy id.
        /// </summary>
        public string GetId()
        {
            // Lower-casing makes two paths that differ only in case give the same id.
            return string.IsNullOrEmpty(Path) ? TerminologyProviderLegacyHash : GetProviderUnqualifiedUri().AbsoluteUri.ToLowerInvariant();
        }

        /// <summary>
        /// Sets Path from a provider URI: the file of a local termbase, or the server address with
        /// the termbase's name after the path separator.
        /// </summary>
        public void CreatePath(Uri uri, string name)
        {
            // For a local termbase Path becomes the operating-system path. For a server termbase
            // it becomes the address, then the separator, then the name, which RemoveTermbaseName
            // takes off again.
            Uri location = RemoveTerminologyProviderUriScheme(uri);
            Local = location.IsFile;
            Path = Local
                ? location.LocalPath
                : location.OriginalString + TerminologyProviderPathSeparator + name;
        }

        static TermbaseSettings()
        {
            TerminologyProviderUriScheme = "sdltb.";
            TerminologyProviderPathSeparator = "\\%\\";
            TerminologyProviderLocalFileUriScheme = "file://";
            TerminologyProviderHttpHeader = "http";
            TerminologyProviderHttpUriScheme = "http://";
            TerminologyProviderLegacyHash = "7bf425df3026efffeb623da4b024f02e9c8ae91dd282214f";
        }
    }
}
