/*
 * Runs an external Squirrel compiler on one .nut file and reports progress through the same events
 * as the PAWN compiler. sqcc.exe runs inside the sqcc temp subfolder, writes name.sq there, and is
 * killed if it runs longer than 30 seconds. On exit code 0 the .sq file is copied next to the
 * source, replacing any old copy; otherwise errors.log is read and passed to ReceivedFullLog.
 * Cleanup runs in every case, so the temp output is gone before the final status and
 * CompilationFinished are raised.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Lanrolia
{
    /// <summary>
    /// Компилятор ЯП Squirrel
    /// </summary>
    internal class SquirrelCompiler : ICompiler
    {
        /// <summary>
        /// Compiler folder and also its working folder, so the relative output name and errors.log
        /// resolve here.
        /// </summary>
        DirectoryInfo tmpdir = null;
        bool compiledOk = false;
        string scriptname = null;
        DirectoryInfo scriptdir = null;

        public SquirrelCompiler(string app_temp_dir)
        {
            this.tmpdir = new DirectoryInfo(app_temp_dir + Path.DirectorySeparatorChar + "sqcc");
        }

        #region Interface Members

        public bool Compiled { get { return this.compiledOk; } }

        public event _Compiler.SendString SetStatus;
        public event _Compiler.SendString ReceivedFullLog;
        public event _Compiler.SendString FatalError;
        public event _Compiler.Signal CompilationStarted;
        public event _Compiler.Signal CompilationFinished;

        public void Compile(string sourceFileName, Encoding src_encd)
        {
            if (!sourceFileName.ToLower().EndsWith(".nut"))
                throw new NotSupportedException("This is not Squirrel source script file (.nut)?");

            this.compiledOk = false;
            this.scriptname = null;
            this.SetStatus(this, "Running compiler...");

            this.CompilationStarted(this);

            try
            {

                scriptdir = new FileInfo(sourceFileName).Directory;
                // The name is taken after the last directory separator.
                int nameStart = sourceFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                this.scriptname = sourceFileName.Substring(nameStart, sourceFileName.Length - nameStart);
                // выделяем имя скрипта
                this.scriptname = this.scriptname.Substring(0, this.scriptname.ToLower().LastIndexOf(".nut"));

                this.SetStatus(this, "Compiling script " + this.scriptname + ".nut...");

                // run compiler
                Process p = new Process();
                p.StartInfo.FileName = tmpdir + Path.DirectorySeparatorChar.ToString() + "sqcc.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                // The relative output name "name.sq" in the arguments resolves against this
                // folder, which is why the copy below reads it from tmpdir.
                p.StartInfo.WorkingDirectory = this.tmpdir.FullName;
                // tmp\\sqcc file.nut file.sq
                p.StartInfo.Arguments = string.Format("\"{0}\" \"{1}.sq\"", sourceFileName, scriptname);

                p.Start();
                // Waits at most 30 seconds, then kills the compiler and waits for it to end; a
                // killed process gives a nonzero exit code and counts as failure.
                p.WaitForExit(30000);
                if (!p.HasExited) { p.Kill(); p.WaitForExit(); }
                int exitcode = p.ExitCode;
                p.Dispose();

                this.compiledOk = exitcode == 0;

                if (exitcode != 0)
                {
                    string logdata = File.ReadAllText(tmpdir + Path.DirectorySeparatorChar.ToString() + "errors.log", Encoding.Default);
                    // Removes the script folder path plus separator from the log: with folder
                    // C:\s, "C:\s\main.nut(3): error" becomes "main.nut(3): error".
                    this.ReceivedFullLog.Invoke(this, logdata.Replace(scriptdir.FullName + Path.DirectorySeparatorChar, ""));
                }

                if (this.compiledOk)
                {
                    // The last argument true overwrites an .sq file already next to the source.
                    File.Copy(tmpdir + Path.DirectorySeparatorChar.ToString() + scriptname + ".sq",
                        scriptdir.FullName + Path.DirectorySeparatorChar + this.scriptname + ".sq",
                        true);
                    this.SetStatus(this, "Successfully compiled " + this.scriptname + ".nut");
                }
            }
            catch (Exception X)
            {
                this.compiledOk = false;
                this.FatalError(this, X.ToString());
            }
            finally
            {
                // Runs after success, failure and exception alike, before the failure status
                // below.
                this.Cleanup();
            }
            
            if(this.compiledOk == false)
                this.SetStatus(this, "Compilation failed.");
            this.CompilationFinished(this);
        }

        #endregion

        /// <summary>
        /// When the build did not succeed, deletes name.sq from the script folder, which also
        /// removes output left by an earlier good build. It then deletes the temp name.sq and
        /// errors.log; File.Delete on a missing file does not throw. Any other error, such as a
        /// null scriptdir when the source path could not be parsed, is ignored.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                // удаляем неудачный скомпилированный файл
                FileInfo re = new FileInfo(this.scriptdir.FullName + Path.DirectorySeparatorChar + this.scriptname + ".sq");
                if (!this.compiledOk)
                    if (re.Exists)
                        re.Delete();
                File.Delete(tmpdir.FullName + Path.DirectorySeparatorChar + scriptname+ ".sq");
                File.Delete(tmpdir.FullName + Path.DirectorySeparatorChar + "errors.log");
            }
            catch { } // no matter
        }
    }
}
