// Stand-in for the host program's framework (TELTATRO.CatapultMdiEditorApi): an editor pane and
// its source-control check-out. The host itself is not part of this repository.
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;

namespace TELTATRO.CatapultMdiEditorApi
{
    /// <summary>
    /// A focusable editor pane showing one file.
    /// </summary>
    public class Editor : UserControl
    {
        private IUrl mCurrentUrl;

        public Editor()
        {
            SetStyle(ControlStyles.Selectable, true);
        }

        public IUrl CurrentUrl
        {
            get
            {
                return mCurrentUrl;
            }
            set
            {
                mCurrentUrl = value;
            }
        }

        /// <summary>
        /// The outermost editor among this one and its parents.
        /// </summary>
        public Editor RootEditor
        {
            get
            {
                Editor root = this;
                for (Control c = Parent; c != null; c = c.Parent)
                {
                    if (c is Editor)
                    {
                        root = (Editor)c;
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Stands in for the host's source-control check-out: asks whether to check out the
        /// read-only files, and on Yes or Yes to All makes them writable.
        /// </summary>
        public DialogAllResult TryCheckOut(UrlList urls, CheckOutAction action)
        {
            using (PasteConfirmDialog dlg = new PasteConfirmDialog())
            {
                string message = "These files are read-only. Do you want to check them out?";
                foreach (Url url in urls)
                {
                    message += "\n" + url.ToUIString();
                }
                dlg.SetMultilineText(dlg.TextBox, message);
                dlg.Run(this);
                if (dlg.DialogAllResult == DialogAllResult.Yes || dlg.DialogAllResult == DialogAllResult.YesToAll)
                {
                    foreach (Url url in urls)
                    {
                        FileSystem.Shared.SetReadOnly(url, false);
                    }
                }
                return dlg.DialogAllResult;
            }
        }
    }
}
