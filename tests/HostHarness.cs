/*
 * Acts as the host for a test: its own temporary folder with three files, and a shown window
 * holding an editor. Update runs the command's update pass; Run follows it with the command itself
 * while a UI timer hands queued steps to the form on top, one at a time and in order. Prompt texts
 * land in mPrompts, and Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELTATRO.CatapultHeaderFileExporterKit.Tests
{
    /// <summary>
    /// Plays the host for a test: project files in a temporary folder, an editor in a shown
    /// window, the command routed through HeaderFileExporter.OnCommand, and each modal form
    /// answered in turn by the next step, as a user would.
    /// </summary>
    public abstract class HostHarness : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, since the GUID is new each time; Dispose deletes it
        /// with everything exported into it.
        /// </summary>
        protected readonly string mDir = Path.Combine(Path.GetTempPath(), "hfe-" + Guid.NewGuid().ToString("N"));

        protected readonly List<string> mPrompts = new List<string>();

        /// <summary>
        /// Only the first step is ever tried; it stays queued for a later tick while the top form
        /// is not its kind.
        /// </summary>
        private readonly List<Func<Form, bool>> mSteps = new List<Func<Form, bool>>();

        private readonly Form mMain = new Form();

        protected readonly Editor mEditor = new Editor();

        protected HostHarness()
        {
            Directory.CreateDirectory(mDir);
            // Read by the h pattern, only A_ONE 1 and A_TWO 0x2 are symbols: the guard #define A_H
            // has no value after its name.
            File.WriteAllText(InDir("a.h"), "#ifndef A_H\n#define A_H\n#define A_ONE 1\n#define A_TWO 0x2\n#endif\n");
            File.WriteAllText(InDir("b.properties"), "B_ONE=10\n");
            File.WriteAllText(InDir("notes.txt"), "A_ONE=1\n");
            mEditor.Dock = DockStyle.Fill;
            mMain.Controls.Add(mEditor);
            // The window must be shown for the editor to accept focus in Update.
            mMain.Show();
        }

        public void Dispose()
        {
            mMain.Dispose();
            Directory.Delete(mDir, true);
        }

        protected string InDir(string name)
        {
            return Path.Combine(mDir, name);
        }

        protected CatapultProject Project(params string[] names)
        {
            UrlList files = new UrlList();
            foreach (string name in names)
            {
                files.Add(new Url(InDir(name)));
            }
            return new CatapultProject(files);
        }

        /// <summary>
        /// The update pass, with the editor focused and showing the current file.
        /// </summary>
        protected CommandContext Update(HeaderFileExporter exporter, string current)
        {
            mEditor.CurrentUrl = current == null ? null : new Url(InDir(current));
            mEditor.Focus();
            Application.DoEvents();
            CommandContext cc = new CommandContext(new ProjectExportHeaderFilesCommand(), true);
            // The exporter must claim the command in the update pass, whatever it decides for
            // Enabled.
            Assert.True(exporter.OnCommand(cc));
            return cc;
        }

        /// <summary>
        /// The update pass and then the command itself, whose dialog the steps answer.
        /// </summary>
        protected void Run(CatapultProject project, string current)
        {
            HeaderFileExporter exporter = new HeaderFileExporter(project, mEditor);
            CommandContext cc = Update(exporter, current);
            Assert.True(cc.Enabled);
            cc.InUpdate = false;
            DateTime end = DateTime.Now.AddSeconds(15);
            bool posted = false;
            Exception failure = null;
            // A Windows Forms timer ticks on the UI thread and keeps ticking inside the modal
            // loops that OnCommand's dialogs and message boxes run.
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    // The last opened form, taken to be the modal one waiting for an answer.
                    Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (DateTime.Now > end)
                    {
                        // Past the deadline the top form is cancelled, one per tick, until the
                        // modal loops unwind and OnCommand returns.
                        top.DialogResult = DialogResult.Cancel;
                    }
                    else if (!posted && mSteps.Count > 0 && top.Visible)
                    {
                        posted = true;
                        top.BeginInvoke((Action)delegate
                        {
                            // Cleared on entry, so if the step opens its own modal form, later
                            // ticks can post the next step to it.
                            posted = false;
                            try
                            {
                                mSteps[0](top);
                            }
                            catch (Exception ex)
                            {
                                // Moving the deadline to now closes the open forms on the next
                                // ticks; the error is rethrown, stack trace kept, once OnCommand
                                // returns.
                                failure = ex;
                                end = DateTime.Now;
                            }
                        });
                    }
                };
                timer.Start();
                exporter.OnCommand(cc);
            }
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
            // The first check fails after a timeout, the second when the command finished with
            // steps still queued.
            Assert.True(DateTime.Now < end, "timed out with the steps left: " + mSteps.Count);
            Assert.Empty(mSteps);
        }

        private void Step(Func<Form, bool> match, Action<Form> act)
        {
            mSteps.Add(delegate(Form f)
            {
                if (!match(f))
                {
                    return false;
                }
                // Removed before acting, because the action can block in a nested modal form and
                // the next step must then be first in line.
                mSteps.RemoveAt(0);
                act(f);
                return true;
            });
        }

        /// <summary>
        /// A step in the export dialog.
        /// </summary>
        protected void InDialog(Action<ExporterHeaderFilesSelectDialog> act)
        {
            Step(f => f is ExporterHeaderFilesSelectDialog, f => act((ExporterHeaderFilesSelectDialog)f));
        }

        /// <summary>
        /// Types the folder and presses Export.
        /// </summary>
        protected void Export(string folder)
        {
            InDialog(d =>
            {
                // A null folder leaves the field empty; any other name is taken inside the test
                // folder, so "out" becomes mDir's out subfolder.
                Get<ComboBox>(d, "mFolder").Text = folder == null ? "" : InDir(folder);
                Get<Button>(d, "mOK").PerformClick();
            });
        }

        /// <summary>
        /// Answers a Yes / Yes to All / No / No to All / Cancel prompt with the button of that text.
        /// </summary>
        protected void Answer(string button)
        {
            Step(f => f is PasteConfirmDialog, f =>
            {
                // The text is recorded before clicking; with no button of that text the prompt
                // stays open until the deadline.
                mPrompts.Add(((PasteConfirmDialog)f).TextBox.Text);
                foreach (Button b in Buttons(f))
                {
                    if (b.Text == button)
                    {
                        b.PerformClick();
                    }
                }
            });
        }

        /// <summary>
        /// Answers a message box.
        /// </summary>
        protected void Message(DialogResult answer)
        {
            // Message boxes are found by their form type's name and their text read from a
            // non-public field; setting DialogResult closes the box.
            Step(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                mPrompts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                f.DialogResult = answer;
            });
        }

        protected static T Get<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Depth first, so buttons inside panels, such as the prompt's button row, are found too.
        /// </summary>
        private static List<Button> Buttons(Control parent)
        {
            List<Button> buttons = new List<Button>();
            foreach (Control c in parent.Controls)
            {
                if (c is Button)
                {
                    buttons.Add((Button)c);
                }
                buttons.AddRange(Buttons(c));
            }
            return buttons;
        }
    }
}
