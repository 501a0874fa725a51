namespace Lanrolia
{
    /// <summary>
    /// Contract for script compilers; progress and results arrive through the events below.
    /// </summary>
    interface ICompiler
    {
        void Compile(string sourceFileName, System.Text.Encoding src_encd);
        bool Compiled { get; }

        event _Compiler.SendString SetStatus;
        event _Compiler.SendString ReceivedFullLog;
        event _Compiler.SendString FatalError;

        event _Compiler.Signal CompilationStarted;
        event _Compiler.Signal CompilationFinished;
    }
}
