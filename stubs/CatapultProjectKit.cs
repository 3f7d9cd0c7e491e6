// Stand-in for the host program's framework (TELTATRO.CatapultProjectKit): the project, its
// attribute store, the command object and the header file model. The host itself is not part
// of this repository.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The Export Header Files command that the host routes to its responders.
    /// </summary>
    public class ProjectExportHeaderFilesCommand
    {
    }

    /// <summary>
    /// A project: its files and the attributes stored with it.
    /// </summary>
    public class CatapultProject
    {
        private UrlList mFiles;

        private ProjectRegistry mRegistry = new ProjectRegistry();

        public CatapultProject(UrlList files)
        {
            mFiles = files;
        }

        /// <summary>
        /// The project's header files, in project order.
        /// </summary>
        public UrlList CollectHeaderFiles()
        {
            UrlList headers = new UrlList();
            headers.AddRange(mFiles.FindAll(url => url.HasExtensionIn(CatapultHeaderFile.Extensions)));
            return headers;
        }

        public ProjectRegistry GetProjectRegistry()
        {
            return mRegistry;
        }

        /// <summary>
        /// Reads a project file from disk; the stand-in knows header files only.
        /// </summary>
        public object LoadFile(Url url, bool reload)
        {
            return new CatapultHeaderFile(url);
        }
    }

    /// <summary>
    /// Named string attributes kept with a project.
    /// </summary>
    public class ProjectRegistry
    {
        private Dictionary<string, string> mAttributes = new Dictionary<string, string>();

        /// <summary>
        /// The attribute's value, or null when it is unset.
        /// </summary>
        public string GetAttributeString(string name)
        {
            string value;
            return mAttributes.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            mAttributes[name] = value;
        }
    }

    /// <summary>
    /// The symbols (name and value, in order) of a header file, read in the format of its
    /// extension and written in the format of a target's.
    /// </summary>
    public class CatapultHeaderFile
    {
        public const string Extensions = "h;inc;bas;properties";

        // Per extension: the pattern of a symbol's line, and its written form.
        private static readonly Dictionary<string, string[]> mFormats = new Dictionary<string, string[]>
        {
            { "h", new string[] { @"^\s*#define\s+(\w+)\s+(.*?)\s*$", "#define {0} {1}" } },
            { "bas", new string[] { @"^\s*Public\s+Const\s+(\w+)\s*=\s*(.*?)\s*$", "Public Const {0} = {1}" } },
            { "inc", new string[] { @"^\s*(\w+)\s*=\s*(.*?)\s*;\s*$", "  {0} = {1};" } },
            { "properties", new string[] { @"^\s*(\w+)\s*=\s*(.*?)\s*$", "{0}={1}" } }
        };

        private List<KeyValuePair<string, string>> mSymbols = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads the file; a missing file throws.
        /// </summary>
        public CatapultHeaderFile(IUrl url)
        {
            Regex pattern = new Regex(mFormats[FormatOf(url)][0], RegexOptions.IgnoreCase);
            foreach (string line in File.ReadAllLines(url.ToUIString()))
            {
                Match m = pattern.Match(line);
                if (m.Success)
                {
                    mSymbols.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                }
            }
        }

        /// <summary>
        /// Writes the symbols in the target's format, creating its folder where it is missing.
        /// </summary>
        public void ExportTo(IUrl target)
        {
            string format = FormatOf(target);
            List<string> lines = new List<string>();
            if (format == "inc")
            {
                lines.Add("const");
            }
            foreach (KeyValuePair<string, string> symbol in mSymbols)
            {
                lines.Add(string.Format(mFormats[format][1], symbol.Key, symbol.Value));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target.ToUIString()));
            File.WriteAllLines(target.ToUIString(), lines);
        }

        private static string FormatOf(IUrl url)
        {
            return Path.GetExtension(url.ToUIString()).TrimStart('.').ToLowerInvariant();
        }
    }
}
