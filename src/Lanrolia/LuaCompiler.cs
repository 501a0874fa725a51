/*
 * Compiles one .lua file into a .out file beside it by running luac52.exe from a luac folder under
 * the temp directory given to the constructor. Progress is reported through the ICompiler events.
 * Compile runs the process to completion, gathers its stdout and stderr into logStr through the
 * two data handlers, and sets Compiled from the exit code. Each event raised here is invoked
 * without a null check, so it needs a subscriber before Compile is called.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Lanrolia
{
    class LuaCompiler : ICompiler
    {
        public event _Compiler.SendString SetStatus;
        public event _Compiler.SendString ReceivedFullLog;
        public event _Compiler.SendString FatalError;
        public event _Compiler.Signal CompilationStarted;
        public event _Compiler.Signal CompilationFinished;

        private DirectoryInfo tmpdir = null;

        private bool compiledOk = false;
        public bool Compiled { get { return compiledOk; } }

        private string scriptname = null;

        private DirectoryInfo scriptdir = null;

        public LuaCompiler(string app_temp_dir)
        {
            this.tmpdir = new DirectoryInfo(app_temp_dir + Path.DirectorySeparatorChar + "luac");
        }

        public void Compile(string sourceFileName, Encoding src_encd)
        {
            if (!sourceFileName.ToLower().EndsWith(".lua"))  // File extension
                throw new NotSupportedException("This is not Lua source script file (.lua)?");

            // Cleared before the run, so any failure inside the try leaves Compiled false.
            compiledOk = false;
            scriptname = null;

            SetStatus(this, "Running compiler...");
            CompilationStarted(this);
            string compilerPath = tmpdir + Path.DirectorySeparatorChar.ToString() + "luac52.exe";
            try
            {
                scriptdir = new FileInfo(sourceFileName).Directory; // Extract file directory
                int nameStart = sourceFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                scriptname = sourceFileName.Substring(nameStart, sourceFileName.Length - nameStart); // Extract filename
                // "C:\s\Game.LUA" gives the scriptname "Game" and the output "C:\s\Game.out".
                scriptname = scriptname.Substring(0, scriptname.ToLower().LastIndexOf(".lua")); // Strips the extension

                string out_file = scriptdir.FullName + Path.DirectorySeparatorChar + scriptname + ".out";


                // Compiling ...
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = compilerPath;
                // {1} comes first, so the output path follows -o and the source path comes last.
                psi.Arguments = string.Format("-o \"{1}\" \"{0}\"", sourceFileName, out_file);

                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = psi.RedirectStandardError = true;

                Process p = new Process();
                p.StartInfo = psi;
                p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
                p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                p.EnableRaisingEvents = true;

                SetStatus(this, "Compiling script " + scriptname + ".lua...");

                // Asynchronous compiler commands exchange
                logStr = "";
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Waits for exit and, because output is read asynchronously, for the redirected
                // streams to finish, so logStr is complete before it is sent.
                p.WaitForExit();

                int result = p.ExitCode;
                p.Dispose();

                // Exit code 0 means success. A non-zero code sends "Compilation aborted." here and
                // "Compilation failed." below.
                compiledOk = (result == 0);
                if (!compiledOk)
                    SetStatus(this, "Compilation aborted.");
                else
                    SetStatus(this, "Compilation completed.");
            }
            catch (Exception ex)
            {
                compiledOk = false;
                // Any failure inside the try, such as the compiler executable not starting, is
                // reported with the full exception text.
                FatalError(this, ex.ToString());
            }
            if (!compiledOk)
                SetStatus(this, "Compilation failed.");
            // Replaces the full compiler path with "lua" in the log.
            ReceivedFullLog(this, logStr.Replace(compilerPath, "lua"));

            CompilationFinished(this);
        }

        private string logStr = "";
        // DATA Received handlers
        void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null when a stream closes, which adds one empty line per stream. The two
            // handlers can run at once on different threads.
            lock (this) logStr += e.Data + Environment.NewLine;
        }

        void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (this) logStr += e.Data + Environment.NewLine;
        }
    }
}
