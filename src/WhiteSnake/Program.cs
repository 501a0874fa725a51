/*
 * Entry point of the WhiteSnake editor. It hooks assembly resolution, records a file path from the
 * command line, loads settings from config.ini beside the executable, creates the main window,
 * loads plugins, prepares the shared open and save dialogs and runs the message loop. After the
 * window closes, plugins get OnExit and the settings are written back. Static fields hold the
 * window, dialogs, settings and the path to open for the rest of the program.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace WhiteSnake
{
    static class Program
    {
        public const string C_APP_VERSION = "3.0.1";
        public const string C_CONFIG_FILE = "config.ini";

        [STAThread]
        static int Main(string[] args)
        {
            // Registered before anything else, so that renamed library files are found the first
            // time code that references them runs.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length != 0)
                CheckCommandLine(args);

            ConfigLoad();

            MainWindow = new frmMain();

            PluginEngine.LoadPlugins();

            PreInit();

            Application.Run(MainWindow);

            // Runs after the main window closes. Settings are saved after plugins have seen
            // OnExit, even when a plugin throws there.
            try
            {
                PluginEngine.Callback("OnExit", null);
            }
            finally
            {
                ConfigSave();
            }

            return 0;
        }

        /// <summary>
        /// Takes the first argument that names an existing file and ignores the rest.
        /// </summary>
        private static bool CheckCommandLine(string[] args)
        {
            foreach (string i in args)
            {
                if (File.Exists(i))
                {
                    _OpenFileName = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Must run after MainWindow is set, because plugins receive it in OnLoad. The open dialog
        /// has an extra first filter, so its 1-based filter indexes are one higher than the save
        /// dialog's: Lua is 2 in save and 3 in open.
        /// </summary>
        private static void PreInit()
        {
            // Save dialog initialization
            dgSave = new SaveFileDialog();
            dgSave.Title = "Save as...";
            dgSave.AutoUpgradeEnabled = dgSave.OverwritePrompt = true;
            dgSave.ShowHelp = dgSave.CreatePrompt = dgSave.RestoreDirectory = false;
            dgSave.Filter = "Squirrel scripts (*.nut)|*.nut|" +
                            "Lua scripts (*.lua)|*.lua|" +
                            "PAWN scripts (*.pwn)|*.pwn|" +
                            "JavaScript scripts (*.js)|*.js|" +
                            "HTML code (*.htm, *.html)|*.htm;*.html|" +
                            "ASPX code (*.asp, *.aspx, *.asax, *.asmx)|*.asp;*.aspx;*.asax;*.asmx|" +
                            "PHP code (*.php, *.php5)|*.php;*.php5|" +
                            "Java code (*.java)|*.java|" +
                            "C# code (*.cs)|*.cs|" +
                            "VB.Net code (*.vb)|*.vb|" +
                            "C++ code (*.c, *.h, *.cc, *.cpp, *.hpp)|*.c;*.h;*.cc;*.cpp;*.hpp|" +
                            "Other Files (*.*)|*.*";

            // Open dialog initialization
            dgOpen = new OpenFileDialog();
            dgOpen.Title = "Open file...";
            dgOpen.AutoUpgradeEnabled = true;
            dgOpen.ShowHelp = dgOpen.RestoreDirectory = dgOpen.AddExtension = dgOpen.Multiselect = false;
            dgOpen.Filter = "All supported script types|*.nut;*.lua;*.pwn;*.js;*.htm;*.html;*.asp;*.aspx;*.asax;*.asmx;*.php;*.php5;*.java;*.cs;*.vb;*.c;*.h;*.cc;*.cpp;*.hpp|" +
                            "Squirrel scripts (*.nut)|*.nut|" +
                            "Lua scripts (*.lua)|*.lua|" +
                            "PAWN scripts (*.pwn)|*.pwn|" +
                            "JavaScript scripts (*.js)|*.js|" +
                            "HTML code (*.htm, *.html)|*.htm;*.html|" +
                            "ASPX code (*.asp, *.aspx, *.asax, *.asmx)|*.asp;*.aspx;*.asax;*.asmx|" +
                            "PHP code (*.php, *.php5)|*.php;*.php5|" +
                            "Java code (*.java)|*.java|" +
                            "C# code (*.cs)|*.cs|" +
                            "VB.Net code (*.vb)|*.vb|" +
                            "C++ code (*.c, *.h, *.cc, *.cpp, *.hpp)|*.c;*.h;*.cc;*.cpp;*.hpp|" +
                            "Other Files (*.*)|*.*";
            PluginEngine.Callback("OnLoad", new object[] { MainWindow });
        }

        public static void ConfigLoad()
        {
            try
            {
                // Any failure, including a missing file, falls back to the defaults.
                Cfg = Lanrolia.ProINI.Load(Application.StartupPath + Path.DirectorySeparatorChar + C_CONFIG_FILE, System.Text.Encoding.Default);
            }
            catch
            {
                ConfigReset();
            }
        }

        public static void ConfigSave()
        {
            // Save an application settings
            if (Cfg != null)
                Lanrolia.ProINI.Save(Cfg, Application.StartupPath + Path.DirectorySeparatorChar + C_CONFIG_FILE);
        }

        /// <summary>
        /// Parsing "[General]" gives an INIFile with an empty Head and one empty node named
        /// General.
        /// </summary>
        public static void ConfigReset()
        {
            Cfg = Lanrolia.ProINI.Load("[General]");
        }

        private static bool Contains(string[] arr, string val) { foreach (string i in arr) if (i == val) return true; return false; }

        /// <summary>
        /// Lets the shell open the URL. An error is shown in a message box and reported as false.
        /// </summary>
        public static bool OpenUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured when tried to open URL:\n" + url + "\n\n" + ex.Message, "Open web link", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public static string _OpenFileName = null;

        public static frmMain MainWindow = null;
        public static SaveFileDialog dgSave = null;
        public static OpenFileDialog dgOpen = null;
        public static ScriptDocument Document = new ScriptDocument();
        public static Lanrolia.INIFile Cfg = null;

        /// <summary>
        /// A name such as "SevenZipSharp, Version=..., Culture=neutral" is cut at the first comma
        /// and given ".dll", then mapped to cs7z.dll in the startup folder. Any other name returns
        /// null, so normal resolution failure follows.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string n = args.Name.Remove(args.Name.IndexOf(',')) + ".dll";
            if (n == "ICSharpCode.TextEditor.dll")
                return Assembly.LoadFile(Application.StartupPath + Path.DirectorySeparatorChar + "icstexedit.dll");
            else if (n == "SevenZipSharp.dll")
                return Assembly.LoadFile(Application.StartupPath + Path.DirectorySeparatorChar + "cs7z.dll");
            else
                return null;
        }
    }
}
