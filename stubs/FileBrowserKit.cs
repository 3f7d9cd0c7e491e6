// Stand-in for the host program's framework (TELTATRO.FileBrowserKit): the file system calls
// the kit makes. The host itself is not part of this repository.
using System.IO;
using TELTATRO.CoreKit;

namespace TELTATRO.FileBrowserKit
{
    /// <summary>
    /// What a source-control check-out is for.
    /// </summary>
    public enum CheckOutAction
    {
        Edit
    }

    /// <summary>
    /// Reads and sets a file's read-only attribute.
    /// </summary>
    public class FileSystem
    {
        private static FileSystem mShared = new FileSystem();

        public static FileSystem Shared
        {
            get
            {
                return mShared;
            }
        }

        public bool IsReadOnly(IUrl url)
        {
            return (File.GetAttributes(url.ToUIString()) & FileAttributes.ReadOnly) != 0;
        }

        public void SetReadOnly(IUrl url, bool readOnly)
        {
            FileAttributes attributes = File.GetAttributes(url.ToUIString()) & ~FileAttributes.ReadOnly;
            File.SetAttributes(url.ToUIString(), readOnly ? attributes | FileAttributes.ReadOnly : attributes);
        }
    }
}
