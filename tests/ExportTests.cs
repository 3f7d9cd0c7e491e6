using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CatapultProjectKit;
using Xunit;

namespace TELTATRO.CatapultHeaderFileExporterKit.Tests
{
    /// <summary>
    /// Jobs 2 to 6: the dialog that the command opens, driven as a user would.
    /// </summary>
    public class ExportTests : HostHarness
    {
        /// <summary>
        /// The include guard of a.h (A_H) is not exported, only A_ONE and A_TWO.
        /// </summary>
        private const string ExportedA = "#define A_ONE 1\n#define A_TWO 0x2\n";

        private void Write(string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InDir(name)));
            File.WriteAllText(InDir(name), text);
        }

        private string Read(string name)
        {
            return File.ReadAllText(InDir(name)).Replace("\r\n", "\n");
        }

        [Fact]
        public void ExportWritesEachCheckedHeaderInEachCheckedFormat()
        {
            CatapultProject project = Project("a.h", "notes.txt", "b.properties");
            InDialog(d =>
            {
                DataGridView table = Get<DataGridView>(d, "mTable");
                // notes.txt is left out although its content parses as properties, so the file
                // type decides.
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("a.h", table.Rows[0].Cells["File"].Value);
                Assert.Equal("b.properties", table.Rows[1].Cells["File"].Value);
                // With no start file every header row starts checked.
                Assert.Equal(true, table.Rows[1].Cells["Export"].Value);
            });
            Export("out");
            Message(DialogResult.No);
            Run(project, null);

            // 8 is 2 headers times 4 formats (h, bas, inc, properties).
            Assert.Equal("8 header files exported. Do you want to open the folder?", mPrompts[0]);
            Assert.Equal(ExportedA, Read("out/a.h"));
            Assert.Equal("Public Const A_ONE = 1\nPublic Const A_TWO = 0x2\n", Read("out/a.bas"));
            Assert.Equal("const\n  A_ONE = 1;\n  A_TWO = 0x2;\n", Read("out/a.inc"));
            Assert.Equal("A_ONE=1\nA_TWO=0x2\n", Read("out/a.properties"));
            Assert.Equal("#define B_ONE 10\n", Read("out/b.h"));
            // The accepted folder is stored in the project registry.
            Assert.Equal(InDir("out"), project.GetProjectRegistry().GetAttributeString("HeaderFileExportFolder"));
        }

        [Fact]
        public void StartFileAloneIsCheckedAndTheLastAcceptedSettingsComeBack()
        {
            CatapultProject project = Project("a.h", "b.properties");
            InDialog(d =>
            {
                DataGridView table = Get<DataGridView>(d, "mTable");
                // With a start file only that row starts checked.
                Assert.Equal(true, table.Rows[0].Cells["Export"].Value);
                Assert.Equal(false, table.Rows[1].Cells["Export"].Value);
                Get<CheckBox>(d, "mBAS").Checked = false;
            });
            Export("first");
            Message(DialogResult.No);
            Run(project, "a.h");
            // 3 is 1 header times the 3 formats still checked.
            Assert.Equal("3 header files exported. Do you want to open the folder?", mPrompts[0]);
            Assert.False(File.Exists(InDir("first/a.bas")));
            Assert.False(File.Exists(InDir("first/b.h")));

            // A new exporter on the same project brings back the last accepted formats and folder.
            InDialog(d =>
            {
                Assert.False(Get<CheckBox>(d, "mBAS").Checked);
                Assert.True(Get<CheckBox>(d, "mH").Checked);
                Assert.Equal(InDir("first"), Get<ComboBox>(d, "mFolder").Text);
                Get<CheckBox>(d, "mBAS").Checked = true;
            });
            Export("second");
            Message(DialogResult.No);
            Run(project, null);

            CatapultProject other = Project("a.h");
            // A folder stored in the project registry is shown over the last used folder, which
            // stays in the list.
            other.GetProjectRegistry().SetAttribute("HeaderFileExportFolder", InDir("stored"));
            InDialog(d =>
            {
                Assert.Equal(InDir("stored"), Get<ComboBox>(d, "mFolder").Text);
                Assert.Contains(InDir("first"), Get<ComboBox>(d, "mFolder").Items.Cast<object>());
                d.DialogResult = DialogResult.Cancel;
            });
            Run(other, null);
        }

        [Fact]
        public void ExportIsDisabledWhileNoRowIsChecked()
        {
            // Changes to the table persist from one step to the next in the same dialog.
            InDialog(d =>
            {
                foreach (DataGridViewRow row in Get<DataGridView>(d, "mTable").Rows)
                {
                    row.Cells["Export"].Value = false;
                }
            });
            InDialog(d =>
            {
                Assert.False(Get<Button>(d, "mOK").Enabled);
                Get<DataGridView>(d, "mTable").Rows[1].Cells["Export"].Value = true;
            });
            InDialog(d =>
            {
                Assert.True(Get<Button>(d, "mOK").Enabled);
                d.DialogResult = DialogResult.Cancel;
            });
            Run(Project("a.h", "b.properties"), null);
        }

        [Fact]
        public void OverwriteAsksAndTheToAllAnswersHoldForTheDialog()
        {
            foreach (string ext in new string[] { "h", "bas", "inc", "properties" })
            {
                Write("out/a." + ext, "old");
            }
            Export("out");
            // "No to All" on the first overwrite prompt covers the other three files, so only one
            // prompt appears.
            Answer("No to All");
            Message(DialogResult.No);
            Run(Project("a.h"), "a.h");
            Assert.Single(mPrompts.FindAll(p => p.Contains("exist.")));
            Assert.Equal("0 header files exported. Do you want to open the folder?", mPrompts[1]);
            Assert.Equal("old", Read("out/a.h"));

            mPrompts.Clear();
            Export("out");
            // Cancel on an overwrite prompt returns to the dialog with no count message, so Export
            // is pressed again.
            Answer("Cancel");
            Export("out");
            Answer("No");
            Answer("Yes to All");
            Message(DialogResult.No);
            Run(Project("a.h"), "a.h");
            // a.bas is the first file prompted, ahead of a.h.
            Assert.StartsWith(InDir("out/a.bas") + " exist.", mPrompts[0]);
            Assert.Equal(4, mPrompts.Count);
            Assert.Equal("3 header files exported. Do you want to open the folder?", mPrompts[3]);
            Assert.Equal("old", Read("out/a.bas"));
            Assert.Equal(ExportedA, Read("out/a.h"));
            Assert.Equal("A_ONE=1\nA_TWO=0x2\n", Read("out/a.properties"));
        }

        [Fact]
        public void ReadOnlyTargetIsCheckedOutFirst()
        {
            Write("out/a.h", "old");
            Write("out/a.inc", "old");
            File.SetAttributes(InDir("out/a.h"), FileAttributes.ReadOnly);
            File.SetAttributes(InDir("out/a.inc"), FileAttributes.ReadOnly);
            Export("out");
            // Overwrite a.h and refuse its read-only prompt, then overwrite a.inc and cancel at
            // its read-only prompt, which returns to the dialog.
            Answer("Yes");
            Answer("No");
            Answer("Yes");
            Answer("Cancel");
            InDialog(d => d.DialogResult = DialogResult.Cancel);
            Run(Project("a.h"), "a.h");
            Assert.Contains("read-only", mPrompts[1]);
            Assert.Equal("old", Read("out/a.h"));

            mPrompts.Clear();
            Export("out");
            // One "Yes to All" for overwriting and one for read-only cover both files.
            Answer("Yes to All");
            Answer("Yes to All");
            Message(DialogResult.No);
            Run(Project("a.h"), "a.h");
            Assert.Equal(3, mPrompts.Count);
            Assert.Equal(ExportedA, Read("out/a.h"));
            Assert.False(File.GetAttributes(InDir("out/a.inc")).HasFlag(FileAttributes.ReadOnly));
            Assert.Equal("const\n  A_ONE = 1;\n  A_TWO = 0x2;\n", Read("out/a.inc"));
        }

        [Fact]
        public void EmptyFolderAndFailuresAreReportedAndTheDialogStaysOpen()
        {
            CatapultProject project = Project("a.h", "missing.h");
            // An empty folder is reported and the dialog stays open.
            Export(null);
            Message(DialogResult.OK);
            Export("out");
            Message(DialogResult.OK);
            InDialog(d => d.DialogResult = DialogResult.Cancel);
            Run(project, null);
            Assert.StartsWith("Folder", mPrompts[0]);
            // missing.h fails, is named in the report, and the dialog again stays open.
            Assert.StartsWith("Failed to export header files\n", mPrompts[1]);
            Assert.Contains("missing.h", mPrompts[1]);
            // A failed export does not store the folder.
            Assert.Null(project.GetProjectRegistry().GetAttributeString("HeaderFileExportFolder"));
        }
    }
}
