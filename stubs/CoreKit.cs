// Stand-in for the host program's framework (TELTATRO.CoreKit): paths, lists, strings and
// values as the kit calls them. The host itself is not part of this repository.
using System;
using System.Collections.Generic;
using System.IO;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A file or folder location.
    /// </summary>
    public interface IUrl
    {
        bool HasExtensionIn(string extensions);

        bool DoesFileExist();

        string ToUIString();

        UrlList ToUrlList();

        Url ToUrl();
    }

    /// <summary>
    /// A file or folder path, always held as a full path.
    /// </summary>
    public class Url : IUrl
    {
        private string mPath;

        public Url(string path)
        {
            mPath = Path.GetFullPath(path);
        }

        /// <summary>
        /// The file name with its extension.
        /// </summary>
        public string Name
        {
            get
            {
                return Path.GetFileName(mPath);
            }
        }

        /// <summary>
        /// The file name without its folder and extension.
        /// </summary>
        public string GetFileName()
        {
            return Path.GetFileNameWithoutExtension(mPath);
        }

        /// <summary>
        /// The file name.extension in this folder.
        /// </summary>
        public IUrl AddFile(string name, string extension)
        {
            return new Url(Path.Combine(mPath, name + "." + extension));
        }

        /// <summary>
        /// True when the extension is one of a ";"-separated list, such as "h;inc", in any case.
        /// </summary>
        public bool HasExtensionIn(string extensions)
        {
            string extension = Path.GetExtension(mPath).TrimStart('.');
            return Array.FindIndex(extensions.Split(';'), e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)) >= 0;
        }

        public bool DoesFileExist()
        {
            return File.Exists(mPath);
        }

        public string ToUIString()
        {
            return mPath;
        }

        public UrlList ToUrlList()
        {
            UrlList list = new UrlList();
            list.Add(this);
            return list;
        }

        public Url ToUrl()
        {
            return this;
        }

        public override bool Equals(object obj)
        {
            Url other = obj as Url;
            return other != null && other.mPath == mPath;
        }

        public override int GetHashCode()
        {
            return mPath.GetHashCode();
        }
    }

    /// <summary>
    /// A list of paths.
    /// </summary>
    public class UrlList : List<Url>
    {
    }

    /// <summary>
    /// A list of strings, such as language names.
    /// </summary>
    public class StringList : List<string>
    {
    }

    /// <summary>
    /// The host's translated string tables are not here: every lookup answers the fallback text.
    /// </summary>
    public abstract class StringManager
    {
        public static string Get(Type scope, int id, string fallback)
        {
            return fallback;
        }

        public static string Get(StringList langs, Type scope, int id, string fallback)
        {
            return fallback;
        }

        public static string GetSL(Type scope, int id, string fallback)
        {
            return fallback;
        }
    }

    /// <summary>
    /// Reads loosely typed values, such as grid cell values.
    /// </summary>
    public static class Value
    {
        public static bool GetBooleanValue(object value, bool defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            return value is bool ? (bool)value : Convert.ToBoolean(value);
        }
    }
}
