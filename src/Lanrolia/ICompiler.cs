using System.Text;

namespace Lanrolia
{
    /// <summary>
    /// One run per Compile call; Compiled reflects only the last run and is reset to false when a
    /// run starts.
    /// </summary>
    internal interface ICompiler
    {
        /// <summary>
        /// Compile source file
        /// </summary>
        /// <param name="source_file_name">Полный путь и имя исходника</param>
        /// <param name="source_file_encoding">Определенная кодировка исходного файла</param>
        void Compile(string source_file_name, Encoding source_file_encoding);

        /// <summary>
        /// True only when the last compiler process exited with code 0.
        /// </summary>
        bool Compiled { get; }

        /// <summary>
        /// Обработчик события
        /// </summary>
        event _Compiler.SendString SetStatus;

        /// <summary>
        /// ReceivedFullLog event handler
        /// </summary>
        event _Compiler.SendString ReceivedFullLog;

        /// <summary>
        /// FatalError event handler
        /// </summary>
        event _Compiler.SendString FatalError;

        /// <summary>
        /// CompilationStarted event handler
        /// </summary>
        event _Compiler.Signal CompilationStarted;

        /// <summary>
        /// CompilationFinished event handler
        /// </summary>
        event _Compiler.Signal CompilationFinished;
    }

    /// <summary>
    /// Shared delegate types; sender is the compiler raising the event.
    /// </summary>
    internal static class _Compiler
    {
        public delegate void SendString(ICompiler sender, string text);
        public delegate void Signal(ICompiler sender);
    }
}
