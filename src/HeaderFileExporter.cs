/*
 * Routes the ProjectExportHeaderFilesCommand to a handler bound to one project and editor. During
 * the command's update pass, the handler enables the command only when the project has header
 * files and works out an initial file. Otherwise it opens ExporterHeaderFilesSelectDialog with
 * itself as controller. That dialog reads Project and Editor back from this controller.
 */
using System.Windows.Forms;
using TELTATRO;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultMdiEditorApi;

namespace TELTATRO.CatapultHeaderFileExporterKit
{
    public class HeaderFileExporter: ResponderController
    {
        private Editor mEditor;

        private CatapultProject mProject;

        public CatapultProject Project
        {
            get 
            { 
                return mProject; 
            }
            set 
            { 
                mProject = value; 
            }
        }

        public Editor Editor
        {
            get 
            { 
                return mEditor; 
            }
        }

        private UrlList mResult = new UrlList();

        public UrlList Result
        {
            get 
            { 
                return mResult; 
            }
        }

        public HeaderFileExporter(CatapultProject p, Editor e) :
            base(e)
        {
            mProject = p;
            mEditor = e;
        }

        public bool OnProjectExportHeaderFilesCommand(CommandContext cc)
        {
            IUrl initialFile = cc.Argument as IUrl;
            // With no explicit argument, the focused editor's file is used when that editor
            // belongs to this root editor and has a header-style extension.
            if (initialFile == null)
            {
                Editor ed = CommandRouter.FindEditor(CommandRouter.FindResponder());
                if (ed != null && ed.ContainsFocus && ed.CurrentUrl != null && ed.RootEditor == mEditor && ed.CurrentUrl.HasExtensionIn("h;inc;bas;properties"))
                {
                    initialFile = ed.CurrentUrl;
                }
            }
            UrlList urls = null;
            if (mProject != null)
            {
                urls = mProject.CollectHeaderFiles();
            }
            // The update pass only sets the enabled state and writes the resolved file back into
            // the argument; no dialog is shown.
            if (cc.InUpdate)
            {
                cc.Enabled = mProject != null && urls != null && urls.Count > 0;
                cc.Argument = initialFile;
                return true;
            }
            using (ExporterHeaderFilesSelectDialog dlg = new ExporterHeaderFilesSelectDialog())
            {
                dlg.StartUrl = initialFile;
                dlg.Controller = this;
                dlg.Run(mEditor);
            }
            return true;
        }

        public bool OnCommand(CommandContext cc)
        {
            // Any other command returns false, leaving it unhandled here.
            return cc.Command is ProjectExportHeaderFilesCommand ? OnProjectExportHeaderFilesCommand(cc) : false;

        }
    }
}
