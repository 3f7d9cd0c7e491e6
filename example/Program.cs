/*
 * Runs the header file exporter once outside the host. Command-line paths become the project's
 * files, and the path after --current becomes the editor's file. When the window shows, the
 * command gets an update pass and, if that enables it, a run, with the verdict and start file
 * printed before the window closes.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CatapultHeaderFileExporterKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;

namespace ExportHeaderFiles
{
    /// <summary>
    /// Plays the host's part: a project of the files named on the command line, an editor showing
    /// the --current file, and the Export Header Files command routed to the kit's exporter.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            UrlList files = new UrlList();
            Editor editor = new Editor();
            for (int i = 0; i < args.Length; i++)
            {
                // For example, a.h b.properties --current a.h gives a two-file project with a.h
                // open in the editor; Url turns each path into a full path from the working
                // folder.
                if (args[i] == "--current" && i + 1 < args.Length)
                {
                    editor.CurrentUrl = new Url(args[++i]);
                }
                else
                {
                    files.Add(new Url(args[i]));
                }
            }
            HeaderFileExporter exporter = new HeaderFileExporter(new CatapultProject(files), editor);

            Form main = new Form();
            main.Text = "Export Header Files example";
            editor.Dock = DockStyle.Fill;
            main.Controls.Add(editor);
            main.Shown += delegate
            {
                // Focus is given and pending messages handled first, so the editor is the focused
                // control when the command is routed.
                editor.Focus();
                Application.DoEvents();
                CommandContext cc = new CommandContext(new ProjectExportHeaderFilesCommand(), true);
                exporter.OnCommand(cc);
                IUrl start = cc.Argument as IUrl;
                Console.WriteLine(cc.Enabled ? "enabled" : "disabled");
                Console.WriteLine("start file: " + (start != null ? start.ToUIString() : "none"));
                if (cc.Enabled)
                {
                    // The same context, no longer in update, makes the second call perform the
                    // command.
                    cc.InUpdate = false;
                    exporter.OnCommand(cc);
                }
                main.Close();
            };
            Application.Run(main);
        }
    }
}
