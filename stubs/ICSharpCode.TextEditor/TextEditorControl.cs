// Stand-in for the ICSharpCode.TextEditor library, which no reachable registry serves: a plain
// multi-line text box with only the members WhiteSnake calls, and no syntax colouring.
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ICSharpCode.TextEditor
{
    public class TextEditorControl : TextBox
    {
        public readonly EditorDocument Document = new EditorDocument();

        public TextEditorControl()
        {
            Multiline = AcceptsTab = AcceptsReturn = true;
            WordWrap = false;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 10);
        }

        /// <summary>
        /// Reads the file into Text; with autodetectEncoding a byte-order mark picks the encoding,
        /// which then becomes Document.TextEditorProperties.Encoding (UTF-8 without a mark).
        /// </summary>
        public void LoadFile(string fileName, bool autoLoadHighlighting, bool autodetectEncoding)
        {
            Encoding encoding = autodetectEncoding ? new UTF8Encoding(false) : Document.TextEditorProperties.Encoding;
            using (StreamReader reader = new StreamReader(fileName, encoding, autodetectEncoding))
            {
                Text = reader.ReadToEnd();
                // The caret goes to the start, so the text box does not select it all on focus.
                Select(0, 0);
                Document.TextEditorProperties.Encoding = reader.CurrentEncoding;
            }
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Text, Document.TextEditorProperties.Encoding);
        }
    }

    public class EditorDocument
    {
        public readonly TextEditorProperties TextEditorProperties = new TextEditorProperties();
    }

    public class TextEditorProperties
    {
        public Encoding Encoding = new UTF8Encoding(false);
    }
}
