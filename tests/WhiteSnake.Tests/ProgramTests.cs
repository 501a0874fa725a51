/*
 * Each test copies only the listed files into a new random temp folder, starts the program there
 * with mono, waits for its window and sends keys through xdotool. It then requires the process to
 * exit within 30 seconds before inspecting the files the run left behind. config.ini is written in
 * that working folder, so settings carry over between runs in the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace WhiteSnake.Tests
{
    /// <summary>
    /// Starts WhiteSnake.exe as a user does, in a copy of the program folder without
    /// ICSharpCode.TextEditor.dll, and drives it with xdotool keys.
    /// </summary>
    public class ProgramTests
    {
        static string CopyProgram()
        {
            string from = AppDomain.CurrentDomain.BaseDirectory;
            string to = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string file in new[] { "WhiteSnake.exe", "WSEAddin.dll", "icstexedit.dll", "plugins/SamplePlugin.dll",
                "tmp/luac/luac52.exe", "tmp/pawncc/pawncc.exe", "tmp/sqcc/sqcc.exe" })
            {
                // Subfolders such as plugins and tmp/luac are created first, since File.Copy does
                // not create them.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(to, file)));
                File.Copy(Path.Combine(from, file), Path.Combine(to, file));
            }
            return to;
        }

        static void Xdotool(string args)
        {
            using (Process x = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                if (!x.WaitForExit(30000)) x.Kill();
            // The pause gives the window time to handle each key before the next one is sent.
            Thread.Sleep(500);
        }

        static void Run(string dir, string args, params string[] keys)
        {
            using (Process p = Process.Start(new ProcessStartInfo("mono", "WhiteSnake.exe " + args) { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // --sync waits until a visible window of this process with a matching title
                // appears, so no key is sent before the window can take it.
                Xdotool("search --sync --onlyvisible --pid " + p.Id + " --name WhiteSnake windowfocus --sync");
                foreach (string key in keys)
                    Xdotool("key " + key);
                bool exited = p.WaitForExit(30000);
                // A hung window is killed before the assert, so a failing test leaves no process
                // running.
                if (!exited) p.Kill();
                Assert.True(exited);
            }
        }

        [Fact]
        public void Start_LoadsThePluginWhoseSettingSurvivesARestart()
        {
            string dir = CopyProgram();
            // Plugins > the sample plugin's item, then File > Exit; twice.
            Run(dir, "", "alt+p", "Return", "alt+f", "x");
            // The second run reads used=1 back from config.ini and its click raises it to 2, which
            // shows the count survives the restart.
            Run(dir, "", "alt+p", "Return", "alt+f", "x");
            string config = File.ReadAllText(Path.Combine(dir, "config.ini"));
            Assert.Contains("[General]", config);
            Assert.Contains("[plugin_sample]" + Environment.NewLine + "used=2", config);
        }

        [Fact]
        public void Start_WithoutAPluginsFolder_RunsAndSavesTheConfig()
        {
            string dir = CopyProgram();
            Directory.Delete(Path.Combine(dir, "plugins"), true);
            Run(dir, "", "alt+f", "x");
            Assert.True(File.Exists(Path.Combine(dir, "config.ini")));
        }

        [Fact]
        public void SaveOfANewScript_AsksForAPathThoughAFileInTheWorkingFolderHasItsName()
        {
            string dir = CopyProgram();
            File.WriteAllText(Path.Combine(dir, "NewScript.pwn"), "keep");
            // Escape cancels the Save dialog; a click in the window gives it the keys back.
            Run(dir, "", "ctrl+s sleep 2 key Escape sleep 1 getwindowfocus mousemove --window %1 100 100 click 1", "alt+f", "x");
            Assert.Equal("keep", File.ReadAllText(Path.Combine(dir, "NewScript.pwn")));
        }

        [Fact]
        public void CompileKey_CompilesTheScriptNamedOnTheCommandLine()
        {
            string dir = CopyProgram();
            string script = WindowTests.TempFile("hello.lua", "print('hello')\n", Encoding.ASCII);
            Run(dir, "\"" + script + "\"", "F5", "alt+f", "x");
            Assert.True(File.Exists(Path.ChangeExtension(script, ".out")));
        }
    }
}
