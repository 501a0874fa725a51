using System;
using System.IO;
using System.Text;

namespace WhiteSnake
{
    /// <summary>
    /// Объект скриптового документа, хранит файл и его параметры, предоставляет некоторые
    /// методы для работы с ним
    /// </summary>
    public class ScriptDocument
    {
        /// <summary>
        /// Полный/краткий путь к документу. Краткий: без указания пути,
        /// на которые будет PATH.
        /// Если документ был с полным путем и это не временный док вроде NewScript.pwn,
        /// то FileExists = true, этот док является настоящим документом, 
        /// который открывается из файла
        /// </summary>
        public string FileName;

        /// <summary>
        /// Был ли открыт этот док из файла (может и не существоать, СМОТРИ КОММЕНТ)
        /// </summary>
        public bool FileExists;

        /// <summary>
        /// Заголовок доката
        /// </summary>
        public string Title;

        /// <summary>
        /// Последний сохраненный текст (обновляется при LOAV/SAVE)
        /// </summary>
        public string SavedText;

        /// <summary>
        /// Теккущий текст
        /// </summary>
        public string CurrentText { get { return Program.MainWindow.txtDocument.Text; } }

        /// <summary>
        /// Both this and CurrentText read the one shared editor control, not a per-document buffer.
        /// </summary>
        public Encoding TextEncoding { get { return Program.MainWindow.txtDocument.Document.TextEditorProperties.Encoding; } }

        public ScriptSyntax ScriptType;

        /// <summary>
        /// When the main window does not exist yet, no status handler is attached and progress
        /// reports are dropped.
        /// </summary>
        public ScriptDocument()
        {
            if (Program.MainWindow == null) return;
            this.WorkingStatus += new OperationStage(Program.MainWindow.OnWorkingStatusChanged);
        }

        public ScriptDocument(ScriptSyntax type)
            : this()
        {
            // New documents get a placeholder name without a folder; FileExists false and
            // SavedText empty mean an empty editor counts as unchanged.
            this.ScriptType = type;
            this.FileName = null;
            this.FileExists = false;
            this.SavedText = string.Empty;
            switch (type)
            {
                case ScriptSyntax.PAWN: this.FileName = this.Title = "NewScript.pwn";
                    break;

                case ScriptSyntax.Squirrel: this.FileName = this.Title = "Untitled.nut";
                    break;

                case ScriptSyntax.Lua: this.FileName = this.Title = "New_Script_.lua";
                    break;

                // Only PAWN, Squirrel and Lua can be created as new documents.
                default: throw new Exception();
            }
        }

        public ScriptDocument(FileInfo file)
            : this()
        {
            this.FileName = file.FullName;
            this.ScriptType = ScriptDocument.DetectType(file.Extension);
            this.Title = file.Name;
            this.FileExists = true;
            // SavedText stays null until Load, so IsChanged is true until the file is loaded.
            this.SavedText = null;
        }

        /// <summary>
        /// Сохранить
        /// </summary>
        /// <param name="_as">true - сохранить как..., иначе сохранение без диалога</param>
        /// <returns>true - в случае успеха, false - при отмене сохранения</returns>
        public bool Save(bool _as)
        {
            // A new document has only a placeholder name such as "NewScript.pwn", so the first
            // save always asks for a path, even when a file of that name is in the working folder.
            if (!this.FileExists || !File.Exists(this.FileName) || _as)
            {
                if (Program.dgSave.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;

                this.FileName = Program.dgSave.FileName;
                this.FileExists = true;
                
                if (!File.Exists(FileName))
                    File.Create(FileName).Close(); // создаем пустой файл, распологающийся указанному месту

                this.Title = new FileInfo(FileName).Name;
                // Recursive call does the actual write, then both paths fall through to _Update.
                this.Save(false);
        
            }
            else
            {
                this._WorkingStatus(60, "Writing to file...");
                this.FileExists = true;
                // сохраняем файл
                Program.MainWindow.txtDocument.SaveFile(FileName);

                // обновляем сохраненный текст
                this.SavedText = this.CurrentText;

                // определяем новую подсветку
                this.DetectType();

                _WorkingStatus(100, "File saved.");
            }
            Program.MainWindow._Update();
            return true;
        }

        /// <summary>
        /// true - номер редакции (ревизия) изменилась, нужно
        /// уведомить об этом пользователя
        /// </summary>
        public bool IsChanged { get { return (this.CurrentText != this.SavedText); } }

        /// <summary>
        /// Case-insensitive; an unknown or empty extension gives None, never an exception.
        /// </summary>
        public static ScriptSyntax DetectType(string ext)
        {
            switch (ext.ToLower())
            {
                case ".pwn": return ScriptSyntax.PAWN;
                case ".nut": return ScriptSyntax.Squirrel;
                case ".lua": return ScriptSyntax.Lua;
                case ".js": return ScriptSyntax.JavaScript;
                case ".html": return ScriptSyntax.HTML;
                case ".htm": return ScriptSyntax.HTML;
                case ".cs": return ScriptSyntax.CSharp;
                case ".php": return ScriptSyntax.PHP;
                case ".php5": return ScriptSyntax.PHP;
                default: return ScriptSyntax.None;
            }
        }

        public void DetectType()
        {
            FileInfo fi = new FileInfo(this.FileName);
            this.ScriptType = ScriptDocument.DetectType(fi.Extension);
        }

        /// <summary>
        /// true - успешно загружено, false - ошибка загрузки в документ.
        /// </summary>
        public bool Load()
        {
            _WorkingStatus(30, null);
            Program.MainWindow.txtDocument.LoadFile(this.FileName, false, true);
            _WorkingStatus(70, "Highlighting script syntax...");
            this.SavedText = this.CurrentText;
            Program.MainWindow._Update();
            // "{fn}" is sent as literal text; nothing here replaces it with the file name.
            _WorkingStatus(100, "Successfully opened file \"{fn}\".");
            return true;
        }

        public delegate void OperationStage(int perc, string stat);
        public event OperationStage WorkingStatus;

        private void _WorkingStatus(int perc, string stat)
        {
            if (WorkingStatus != null) WorkingStatus(perc, stat);
        }
    }
    
    public enum ScriptSyntax { None, PAWN, Squirrel, Lua, JavaScript, HTML, PHP, ASPX, Java, CSharp, CPP }
}
