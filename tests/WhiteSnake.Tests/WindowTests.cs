/*
 * Builds the main window inside the test process the way Main does, then checks its title, editor
 * text, status line and New menu, and that a file's encoding survives open, edit and save. All
 * tests share Program's static fields and one display, so parallel runs are turned off. Each file
 * from TempFile sits in its own random folder, so equal names never clash.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhiteSnake.Tests
{
    public class WindowTests : IDisposable
    {
        // Lets Mono destroy the closed windows, which would otherwise keep the display's focus.
        public void Dispose()
        {
            Application.DoEvents();
        }

        public static string TempFile(string name, string text, Encoding encoding)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text, encoding);
            return file;
        }

        // As Main does it: the window is Program.MainWindow before it is shown.
        static frmMain StartWindow(string openFileName)
        {
            // OnLoad reads this when the window is shown, so it must be set before Show.
            Program._OpenFileName = openFileName;
            Program.MainWindow = new frmMain();
            Program.MainWindow.Show();
            return Program.MainWindow;
        }

        [Fact]
        public void Start_OpensTheFileNamedOnTheCommandLine()
        {
            using (frmMain window = StartWindow(TempFile("start.lua", "print(1)\n", Encoding.ASCII)))
            {
                Assert.Equal("print(1)\n", window.txtDocument.Text);
                Assert.Equal("start.lua - WhiteSnake 3.0.1", window.Text);
            }
        }

        [Fact]
        public void FileNew_StartsAnEmptyScriptOfThatType()
        {
            using (frmMain window = StartWindow(null))
            {
                Assert.Equal("NewScript.pwn - WhiteSnake 3.0.1", window.Text);
                ToolStripMenuItem file = (ToolStripMenuItem)window.MainMenuStrip.Items[0];
                ((ToolStripMenuItem)file.DropDownItems[0]).DropDownItems[2].PerformClick();
                Assert.Equal(ScriptSyntax.Lua, Program.Document.ScriptType);
                Assert.Equal("", window.txtDocument.Text);
                Assert.Equal("New_Script_.lua - WhiteSnake 3.0.1", window.Text);
            }
        }

        [Fact]
        public void OpenEditSave_KeepsTheTextInTheFilesEncoding()
        {
            // Encoding.Unicode writes UTF-16 little-endian with the FF FE mark, and the non-ASCII
            // name and text show whether both survive.
            string file = TempFile("wörld.pwn", "new héllo[]\n", Encoding.Unicode);
            using (frmMain window = StartWindow(null))
            {
                Program.Document = new ScriptDocument(new FileInfo(file));
                Program.Document.Load();
                Assert.Equal("new héllo[]\n", window.txtDocument.Text);
                Assert.False(Program.Document.IsChanged);
                // Items[1] is the status label, since the progress bar was added first.
                Assert.Equal("Successfully opened file \"wörld.pwn\".", window.Controls.OfType<StatusStrip>().Single().Items[1].Text);

                // Appending raises TextChanged, which refreshes the title with the '*' mark.
                window.txtDocument.Text += "main() {}\n";
                Assert.True(Program.Document.IsChanged);
                Assert.Equal("wörld.pwn* - WhiteSnake 3.0.1", window.Text);

                Assert.True(Program.Document.Save(false));
                Assert.False(Program.Document.IsChanged);
                Assert.Equal("wörld.pwn - WhiteSnake 3.0.1", window.Text);
                byte[] saved = File.ReadAllBytes(file);
                // The mark found on load is written again on save, so the file stays UTF-16.
                Assert.Equal(new byte[] { 0xFF, 0xFE }, saved.Take(2));
                Assert.Equal("new héllo[]\nmain() {}\n", Encoding.Unicode.GetString(saved, 2, saved.Length - 2));
            }
        }

        [Fact]
        public void DetectType_IgnoresCaseAndGivesNoneForUnknownExtensions()
        {
            // Case is ignored; .htm and .php5 still map, and unknown or empty extensions give
            // None.
            Assert.Equal(ScriptSyntax.PAWN, ScriptDocument.DetectType(".PWN"));
            Assert.Equal(ScriptSyntax.Squirrel, ScriptDocument.DetectType(".Nut"));
            Assert.Equal(ScriptSyntax.Lua, ScriptDocument.DetectType(".lua"));
            Assert.Equal(ScriptSyntax.HTML, ScriptDocument.DetectType(".htm"));
            Assert.Equal(ScriptSyntax.PHP, ScriptDocument.DetectType(".php5"));
            Assert.Equal(ScriptSyntax.None, ScriptDocument.DetectType(".java"));
            Assert.Equal(ScriptSyntax.None, ScriptDocument.DetectType(""));
        }
    }
}
