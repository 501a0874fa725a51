/*
 * Runs an external PAWN compiler on one .pwn file and reports its progress through events. Compile
 * checks the extension, then raises SetStatus and CompilationStarted. It then starts pawncc.exe
 * from the pawncc subfolder of the temp folder and waits for it with no time limit. A zero exit
 * code sets Compiled; otherwise the compiler's error log goes to ReceivedFullLog. An exception
 * during the run goes to FatalError, and CompilationFinished is raised at the end whenever the
 * extension check passed.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace Lanrolia
{
    /// <summary>
    /// Объект компилятора PAWN
    /// </summary>
    internal class PawnCompiler : ICompiler
    {
        /// <summary>
        /// Folder that holds pawncc.exe; the compiler is also told to write err.log here.
        /// </summary>
        DirectoryInfo tmpdir = null;
        bool compiledOk = false;
        string scriptname = null;
        DirectoryInfo scriptdir = null;

        /// <summary>
        /// Инициализация тестовой компиляции
        /// </summary>
        /// <param name="app_temp_dir">Папка, где будут создаваться временные файлы
        /// при компиляции, с файлами компилятора PAWN</param>
        public PawnCompiler(string app_temp_dir)
        {
            this.tmpdir = new DirectoryInfo(app_temp_dir + Path.DirectorySeparatorChar + "pawncc");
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
            // The check ignores case. A wrong extension throws before any event is raised, so
            // neither CompilationStarted nor CompilationFinished is sent.
            if(!sourceFileName.ToLower().EndsWith(".pwn"))
        		throw new NotSupportedException("This is not PAWN source script file (.pwn)?");
            
            this.compiledOk = false;
            this.scriptname = null;
            // Events are raised without a null check, so each needs a handler attached before
            // Compile is called.
            this.SetStatus(this, "Running compiler...");

            this.CompilationStarted(this);

            try
            {
                this.scriptdir = new FileInfo(sourceFileName).Directory;
                // The name is taken after the last directory separator; "a.b.pwn" gives "a.b".
                int nameStart = sourceFileName.LastIndexOf(Path.DirectorySeparatorChar)+1;
                this.scriptname = sourceFileName.Substring(nameStart, sourceFileName.Length - nameStart);
                // выделяем имя скрипта
                this.scriptname = this.scriptname.Substring(0, this.scriptname.ToLower().LastIndexOf(".pwn"));

                // The include folder sits beside the script's parent folder: for
                // C:\srv\gamemodes\x.pwn it is C:\srv\pawno\include.
                string inc_path = this.scriptdir.Parent.FullName + Path.DirectorySeparatorChar + "pawno" + Path.DirectorySeparatorChar + "include";
                // Запускаем компилятор
                Process p = new Process();
                p.StartInfo.FileName = tmpdir + Path.DirectorySeparatorChar.ToString() + "pawncc.exe";
                string errpath = tmpdir + Path.DirectorySeparatorChar.ToString() + "err.log";
                // -e sends compiler errors to err.log in the compiler folder and -i adds the
                // include folder, while the working folder is the script's own folder.
                p.StartInfo.Arguments = "\"" + sourceFileName + "\" -e\"" + errpath + "\" -i\"" + inc_path + "\"";
                p.StartInfo.WorkingDirectory = this.scriptdir.FullName;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;

                this.SetStatus(this, "Compiling script " + this.scriptname + ".pwn...");
                p.Start();
                p.WaitForExit();
                int exitcode = p.ExitCode;
                p.Dispose();

                // Only exit code 0 counts as success, whatever the compiler printed.
                this.compiledOk = exitcode == 0;

                if (!this.compiledOk)
                {
                    this.SetStatus(this, "Compilation aborted.");
                    // The log is read only on failure, with the system default encoding; if the
                    // file is missing, the read throws and the catch reports a fatal error
                    // instead.
                    string logdata = File.ReadAllText(errpath, Encoding.Default);
                    this.ReceivedFullLog(this, logdata);
                }
                else
                    this.SetStatus(this, "Compilation completed.");
            }
            catch (Exception X)
            {
                this.compiledOk = false;
                this.FatalError(this, X.ToString());
            }
            
            
            if (this.compiledOk == false)
                this.SetStatus(this, "Compilation failed.");
            this.CompilationFinished(this);
        }

        #endregion
    }
}
