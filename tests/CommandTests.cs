/*
 * Checks the update pass of the Export Header Files command: when it is enabled, and which start
 * file it hands back in the context's Argument.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.CatapultHeaderFileExporterKit.Tests
{
    /// <summary>
    /// Job 1: the update pass of the Export Header Files command.
    /// </summary>
    public class CommandTests : HostHarness
    {
        [Fact]
        public void UpdatePassEnablesForHeaderFilesAndHandsBackTheFocusedEditorsFile()
        {
            // notes.txt is no header by its extension, so only a.h and b.properties count; Url
            // equality compares full paths.
            HeaderFileExporter exporter = new HeaderFileExporter(Project("notes.txt", "a.h", "b.properties"), mEditor);
            CommandContext cc = Update(exporter, "a.h");
            Assert.True(cc.Enabled);
            Assert.Equal(new Url(InDir("a.h")), cc.Argument);

            Assert.False(Update(new HeaderFileExporter(Project("notes.txt"), mEditor), "a.h").Enabled);
            // Another command object is not claimed, so OnCommand returns false.
            Assert.False(exporter.OnCommand(new CommandContext(new object(), true)));
        }

        [Fact]
        public void StartFileIsTheArgumentElseAHeaderInTheFocusedEditor()
        {
            HeaderFileExporter exporter = new HeaderFileExporter(Project("a.h", "b.properties"), mEditor);
            Assert.Null(Update(exporter, "notes.txt").Argument);
            Assert.Null(Update(exporter, null).Argument);

            // An argument set before the pass survives it, even with the editor's file left null
            // by the previous call.
            CommandContext cc = new CommandContext(new TELTATRO.CatapultProjectKit.ProjectExportHeaderFilesCommand(), true);
            cc.Argument = new Url(InDir("b.properties"));
            exporter.OnCommand(cc);
            Assert.Equal(new Url(InDir("b.properties")), cc.Argument);
        }
    }
}
