/*
 * Runs the Lua, Squirrel and PAWN compilers on small scripts, each written into its own temp
 * folder, and checks the Compiled flag, where the output lands and what the log box would show.
 * Compile wires up the same five events the main window does and returns the log text, while the
 * events list records status texts and markers in the order they arrive. Further tests check that
 * a wrong extension throws before any event fires, and that a missing compiler program is reported
 * as fatal yet still ends with CompilationFinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lanrolia;
using Xunit;

namespace WhiteSnake.Tests
{
    public class CompilerTests
    {
        // The build puts the compilers' programs in tmp/ beside the program, and so beside the tests.
        static readonly string Tmp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp");

        // Gives all five events handlers, as the main window does; returns the log box's text.
        static string Compile(ICompiler compiler, string file, List<string> events)
        {
            StringBuilder log = new StringBuilder();
            compiler.SetStatus += (sender, text) => events.Add(text);
            compiler.ReceivedFullLog += (sender, text) => log.Append(text);
            compiler.FatalError += (sender, text) => { events.Add("fatal"); log.Append(text); };
            compiler.CompilationStarted += sender => events.Add("started");
            compiler.CompilationFinished += sender => events.Add("finished");
            compiler.Compile(file, Encoding.UTF8);
            // The text is read as soon as Compile returns, so these tests depend on the events
            // having been raised by then.
            return log.ToString();
        }

        static string Compile(ICompiler compiler, string file)
        {
            return Compile(compiler, file, new List<string>());
        }

        [Fact]
        public void Lua_WritesTheOutBesideTheScriptOrLogsTheErrorLine()
        {
            string good = WindowTests.TempFile("Game.LUA", "print('ok')\n", Encoding.ASCII);
            LuaCompiler compiler = new LuaCompiler(Tmp);
            // Reusing this instance below adds a second set of handlers; the first set still
            // writes to the first call's builder, so each returned log holds only its own run.
            Compile(compiler, good);
            Assert.True(compiler.Compiled);
            // The output keeps the script's base name with .out and sits beside the script; the
            // upper-case .LUA extension is still accepted.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(good), "Game.out")));

            string bad = WindowTests.TempFile("bad.lua", "x = 1\nx = = 2\n", Encoding.ASCII);
            Assert.Contains("bad.lua:2:", Compile(compiler, bad));
            // Compiled reflects only the latest run on this instance.
            Assert.False(compiler.Compiled);
        }

        [Fact]
        public void Squirrel_CopiesTheSqBesideTheScriptOrLogsErrorsWithoutTheFolder()
        {
            string good = WindowTests.TempFile("good.nut", "function f() { return [1]; }\n", Encoding.ASCII);
            SquirrelCompiler compiler = new SquirrelCompiler(Tmp);
            Compile(compiler, good);
            Assert.True(compiler.Compiled);
            Assert.True(File.Exists(Path.ChangeExtension(good, ".sq")));

            string bad = WindowTests.TempFile("bad.nut", "function f() {\n  return (1;\n}\n", Encoding.ASCII);
            // A stale output is planted first; the failed compile must leave no .sq behind.
            File.WriteAllText(Path.ChangeExtension(bad, ".sq"), "old");
            Assert.StartsWith("bad.nut(3)", Compile(compiler, bad));
            Assert.False(compiler.Compiled);
            Assert.False(File.Exists(Path.ChangeExtension(bad, ".sq")));
            Assert.False(File.Exists(Path.Combine(Tmp, "sqcc", "errors.log")));
        }

        [Fact]
        public void Pawn_WritesTheAmxInTheScriptFolderOrLogsTheErrorFile()
        {
            string good = WindowTests.TempFile("good.pwn", "main() { print(\"ok\"); }\n", Encoding.ASCII);
            PawnCompiler compiler = new PawnCompiler(Tmp);
            Compile(compiler, good);
            Assert.True(compiler.Compiled);
            Assert.True(File.Exists(Path.ChangeExtension(good, ".amx")));

            string bad = WindowTests.TempFile("bad.pwn", "main()\n{\n  print(\"x\";\n}\n", Encoding.ASCII);
            Assert.Contains("bad.pwn(4)", Compile(compiler, bad));
            Assert.False(compiler.Compiled);
        }

        [Fact]
        public void WrongExtension_ThrowsBeforeAnyEvent()
        {
            string file = WindowTests.TempFile("script.txt", "", Encoding.ASCII);
            foreach (ICompiler compiler in new ICompiler[] { new LuaCompiler(Tmp), new SquirrelCompiler(Tmp), new PawnCompiler(Tmp) })
            {
                List<string> events = new List<string>();
                Assert.Throws<NotSupportedException>(() => Compile(compiler, file, events));
                // Not even CompilationStarted fires before the exception.
                Assert.Empty(events);
            }
        }

        [Fact]
        public void MissingCompiler_IsAFatalErrorAndStillFinishes()
        {
            string file = WindowTests.TempFile("script.lua", "print(1)\n", Encoding.ASCII);
            List<string> events = new List<string>();
            // The script's own folder holds no compiler programs, so the compiler cannot be found
            // there.
            LuaCompiler compiler = new LuaCompiler(Path.GetDirectoryName(file));
            Compile(compiler, file, events);
            Assert.False(compiler.Compiled);
            // Only the last three events are checked: fatal, then the status text, then finished.
            Assert.Equal(new[] { "fatal", "Compilation failed.", "finished" }, events.GetRange(events.Count - 3, 3));
        }
    }
}
