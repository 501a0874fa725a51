/*
 * Builds the editor window in code and ties its menus to the single script held in
 * Program.Document. New, Open and closing the window each go through AskSave first, so unsaved
 * edits are either saved or the action stops. Compile saves the script to disk when needed, picks
 * a compiler by the script's type, and routes that compiler's events into the status label, the
 * progress bar and the log box. Every edit refreshes the title through _Update, which marks a
 * changed document with '*'.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.TextEditor;
using Lanrolia;

namespace WhiteSnake
{
    /// <summary>
    /// Главное окно: один документ в txtDocument, вывод компилятора в txtLog
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Kept as a Control so that laying out this class, which Mono does when it compiles Main,
        /// does not load the editor library before Program's AssemblyResolve handler can find it.
        /// </summary>
        private Control editor;
        /// <summary>
        /// Each read casts the field back; the constructor is the only place that sets it, and
        /// always to a TextEditorControl, so the cast holds.
        /// </summary>
        public TextEditorControl txtDocument { get { return (TextEditorControl)this.editor; } }
        private TextBox txtLog;
        private ToolStripStatusLabel lblStatus;
        private ToolStripProgressBar pbStatus;

        public frmMain()
        {
            this.editor = new TextEditorControl();
            this.txtDocument.Dock = DockStyle.Fill;
            this.txtDocument.TextChanged += delegate { this._Update(); };

            this.txtLog = new TextBox();
            this.txtLog.Dock = DockStyle.Bottom;
            this.txtLog.Multiline = this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Height = 120;

            StatusStrip status = new StatusStrip();
            this.pbStatus = new ToolStripProgressBar();
            this.lblStatus = new ToolStripStatusLabel("Ready.");
            status.Items.AddRange(new ToolStripItem[] { this.pbStatus, this.lblStatus });

            ToolStripMenuItem mnuNew = new ToolStripMenuItem("&New");
            // The syntax rides in each item's Tag and mnuNew_Click reads it back from the sender,
            // so one handler serves all three items.
            foreach (ScriptSyntax type in new ScriptSyntax[] { ScriptSyntax.PAWN, ScriptSyntax.Squirrel, ScriptSyntax.Lua })
                mnuNew.DropDownItems.Add(type + " script", null, mnuNew_Click).Tag = type;
            ToolStripMenuItem mnuFile = new ToolStripMenuItem("&File");
            mnuFile.DropDownItems.AddRange(new ToolStripItem[] {
                mnuNew,
                new ToolStripMenuItem("&Open...", null, mnuOpen_Click) { ShortcutKeys = Keys.Control | Keys.O },
                new ToolStripMenuItem("&Save", null, delegate { Program.Document.Save(false); }) { ShortcutKeys = Keys.Control | Keys.S },
                new ToolStripMenuItem("Save &as...", null, delegate { Program.Document.Save(true); }),
                new ToolStripSeparator(),
                new ToolStripMenuItem("E&xit", null, delegate { this.Close(); }) });
            ToolStripMenuItem mnuBuild = new ToolStripMenuItem("&Build");
            mnuBuild.DropDownItems.Add(new ToolStripMenuItem("&Compile", null, mnuCompile_Click) { ShortcutKeys = Keys.F5 });
            // Plugins find this menu by its name and add their items to it.
            ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("&Plugins");
            mnuPlugins.Name = "mnuPlugins";

            this.MainMenuStrip = new MenuStrip();
            this.MainMenuStrip.Items.AddRange(new ToolStripItem[] { mnuFile, mnuBuild, mnuPlugins });

            // The last control docks first, so the editor fills what the others leave.
            this.Controls.AddRange(new Control[] { this.txtDocument, this.txtLog, status, this.MainMenuStrip });
            this.ClientSize = new System.Drawing.Size(800, 600);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Файл из командной строки, иначе новый скрипт PAWN
            if (Program._OpenFileName != null)
                this.OpenDocument(Program._OpenFileName);
            else
                this.NewDocument(ScriptSyntax.PAWN);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancel is set before base.OnFormClosing runs, so FormClosing handlers already see
            // the user's choice; a false from AskSave keeps the window open.
            e.Cancel = !this.AskSave();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Заголовок окна: документ, отметка изменений, версия программы
        /// </summary>
        public void _Update()
        {
            // Example: a changed document titled wörld.pwn gives "wörld.pwn* - WhiteSnake "
            // followed by the version.
            this.Text = string.Format("{0}{1} - WhiteSnake {2}", Program.Document.Title, Program.Document.IsChanged ? "*" : "", Program.C_APP_VERSION);
        }

        /// <summary>
        /// A null stat keeps the status text; "{fn}" shows as the document's title.
        /// </summary>
        public void OnWorkingStatusChanged(int perc, string stat)
        {
            // ToolStripProgressBar throws for values outside its Minimum to Maximum range, 0 to
            // 100 here, so perc must stay inside it.
            this.pbStatus.Value = perc;
            if (stat != null)
                this.lblStatus.Text = stat.Replace("{fn}", Program.Document.Title);
        }

        /// <summary>
        /// false - the user cancelled, and the action that asked stops.
        /// </summary>
        private bool AskSave()
        {
            if (!Program.Document.IsChanged) return true;
            switch (MessageBox.Show("Save changes to " + Program.Document.Title + "?", "WhiteSnake", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                // The save's own result is passed on, so a failed or cancelled save also stops the
                // action that asked.
                case DialogResult.Yes: return Program.Document.Save(false);
                case DialogResult.No: return true;
                // Cancel, or closing the message box, keeps the current document and stops the
                // action.
                default: return false;
            }
        }

        private void NewDocument(ScriptSyntax type)
        {
            // The document is replaced before the text is cleared, so any title update raised by
            // TextChanged already reads the new document; the call below refreshes the title in
            // any case.
            Program.Document = new ScriptDocument(type);
            this.txtDocument.Text = string.Empty;
            this._Update();
        }

        private void OpenDocument(string fileName)
        {
            Program.Document = new ScriptDocument(new FileInfo(fileName));
            Program.Document.Load();
        }

        private void mnuNew_Click(object sender, EventArgs e)
        {
            if (this.AskSave())
                this.NewDocument((ScriptSyntax)((ToolStripItem)sender).Tag);
        }

        private void mnuOpen_Click(object sender, EventArgs e)
        {
            // The && short-circuits, so the Open dialog appears only once the save question is
            // settled, and cancelling the dialog leaves the current document in place.
            if (this.AskSave() && Program.dgOpen.ShowDialog() == DialogResult.OK)
                this.OpenDocument(Program.dgOpen.FileName);
        }

        private void mnuCompile_Click(object sender, EventArgs e)
        {
            ScriptDocument doc = Program.Document;
            // Компиляторы читают файл с диска
            if ((doc.IsChanged || !doc.FileExists) && !doc.Save(false)) return;
            string tmp = Application.StartupPath + Path.DirectorySeparatorChar + "tmp";
            ICompiler compiler;
            switch (doc.ScriptType)
            {
                case ScriptSyntax.PAWN: compiler = new PawnCompiler(tmp); break;
                case ScriptSyntax.Squirrel: compiler = new SquirrelCompiler(tmp); break;
                case ScriptSyntax.Lua: compiler = new LuaCompiler(tmp); break;
                // Syntaxes with no compiler, such as the HTML or PHP types that DetectType can
                // return, end with a status message and nothing is compiled.
                default: this.lblStatus.Text = "There is no compiler for " + doc.Title + "."; return;
            }
            // Each click makes a new compiler, so these handlers never pile up on one instance.
            compiler.SetStatus += delegate(ICompiler c, string text) { this.lblStatus.Text = text; };
            compiler.ReceivedFullLog += this.Compiler_Log;
            compiler.FatalError += this.Compiler_Log;
            // Each run clears the previous log and resets the bar; finishing sets the bar to 100,
            // which the tests show also happens after a fatal error.
            compiler.CompilationStarted += delegate { this.txtLog.Clear(); this.pbStatus.Value = 0; };
            compiler.CompilationFinished += delegate { this.pbStatus.Value = 100; };
            compiler.Compile(doc.FileName, doc.TextEncoding);
        }

        private void Compiler_Log(ICompiler sender, string text)
        {
            this.txtLog.AppendText(text);
        }
    }
}
