/*
 * Reads and writes a simple INI-style text format, held in memory as an INIFile: a Head node for
 * values that come before any section, plus a list of named nodes. Each node holds ordered
 * name/value/comment entries. ProINI.Load parses text line by line into this model, and
 * ProINI.Save writes it back. Both pass names and values through reps, which stores '=', '#', '%',
 * brackets and line breaks as %.. markers in the file. ININode and INIFile look entries up by name
 * with linear scans, so duplicate names are allowed, and a lookup takes the first match unless an
 * occurrence number is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Lanrolia
{
    /// <summary>
    /// One entry of a node. A null Comment means Save writes no '#' part for it.
    /// </summary>
    public class INIValue
    {
        public string Name;
        public string Value;
        public string Comment;

        public INIValue(string name, string value, string comment)
        {
            Name = name;
            Value = value;
            Comment = comment;
        }

        /// <summary>
        /// Splits any '#' comment off value: "5 # max" gives Value "5" and Comment "max". AddValue
        /// creates values this way, but the indexer setter stores text as given.
        /// </summary>
        public INIValue(string name, string value)
            : this(name, null, null)
        {
            Value = ProINI.GetCommentFromValue(value, out Comment);
        }

        /// <summary>
        /// Debug text: Name "k", Value "v" and Comment "c" give "k: v (c)". With no comment the
        /// result keeps a trailing space, "k: v ".
        /// </summary>
        public override string ToString()
        {
            string comment = "";
            if (Comment != null)
                comment = "(" + Comment + ")";
            return String.Format("{0}: {1} {2}", Name, Value, comment);
        }
    }

    /// <summary>
    /// A section: a name, an optional header comment and its entries, kept in the order they were
    /// read or added.
    /// </summary>
    public class ININode
    {
        public string Name;
        public string Comment;
        public List<INIValue> Values;

        public ININode(string name, string comment)
        {
            Name = name;
            Comment = comment;
            Values = new List<INIValue>();
        }

        /// <summary>
        /// Comment ends up null, so Save writes the header as a plain "[name]".
        /// </summary>
        public ININode(string name)
            : this(name, "NULL")
        {
            Comment = null;
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes made through either reference are seen
        /// by both.
        /// </summary>
        public ININode(string name, List<INIValue> values)
            : this(name)
        {
            Values = values;
        }
        /// <summary>
        /// INIFile uses this default for Head, whose name Save never writes.
        /// </summary>
        public ININode()
            : this("Unnamed") { }

        /// <summary>
        /// Reading a missing name returns null. Assigning requires the name to exist, because
        /// findIndex gives -1 and Values[-1] throws ArgumentOutOfRangeException.
        /// </summary>
        public string this[string vName]
        {
            get
            {
                int id = findIndex(vName);
                if (id < 0) return null;
                return this[id];
            }
            set { int id = findIndex(vName); this[id] = value; }
        }

        public string this[int vId]
        {
            get { return Values[vId].Value; }
            set { Values[vId].Value = value; }
        }

        /// <summary>
        /// Returns the index of the first value with this name, or -1. Names are compared
        /// case-sensitively with ==.
        /// </summary>
        private int findIndex(string name)
        {
            if (Values != null)
            {
                for (int i = 0; i < Values.Count; i++)
                    if (Values[i].Name == name)
                        return i;
            }
            return -1;
        }

        public override string ToString()
        {
            string result = Name;
            if (Comment != null)
                result += " (" + Comment + ")";
            return result;
        }

        /// <summary>
        /// The name must exist, since a missing one gives RemoveAt(-1), which throws. Only the
        /// first match is removed.
        /// </summary>
        public void RemoveValue(string valueName)
        {
            Values.RemoveAt(findIndex(valueName));
        }

        public bool IsValueExists(string valueName)
        {
            return findIndex(valueName) != -1;
        }

        public string GetValue(string valueName, string defaultValue)
        {
            if (IsValueExists(valueName))
                return this[valueName];
            return defaultValue;
        }

        /// <summary>
        /// A new name goes through AddValue, so any '#' part is split into the comment. An existing
        /// name is overwritten with the text as given, so "1 # x" is stored whole in Value.
        /// </summary>
        public void SetValue(string valueName, string newValue)
        {
            if (!IsValueExists(valueName))
                AddValue(valueName, newValue);
            else this[valueName] = newValue;
        }

        /// <summary>
        /// A duplicate name throws. The returned index is the position of the new entry, which is
        /// always the last one in Values.
        /// </summary>
        public int AddValue(string name, string value)
        {
            if (IsValueExists(name))
                throw new ArgumentException("Value with same key is already exists.");
            Values.Add(new INIValue(name, value));
            return findIndex(name);
        }

        /// <summary>
        /// A list entry is a bare line: the text becomes the Name and the Value is empty, which
        /// Save writes without a trailing '='.
        /// </summary>
        public void AddListValue(string value)
        {
            Values.Add(new INIValue(value, string.Empty));
        }

        public string GetComment(int valueId)
        {
            return Values[valueId].Comment;
        }

        /// <summary>
        /// The name overloads pass -1 for a missing name, so they throw just as the index overloads
        /// do when out of range.
        /// </summary>
        public string GetComment(string valueName)
        {
            return GetComment(findIndex(valueName));
        }

        public void SetComment(int valueId, string newComment)
        {
            Values[valueId].Comment = newComment;
        }

        public void SetComment(string valueName, string newComment)
        {
            SetComment(findIndex(valueName), newComment);
        }

        public void RenameValue(int valueId, string newName)
        {
            Values[valueId].Name = newName;
        }

        public void RenameValue(string oldValueName, string newName)
        {
            RenameValue(findIndex(oldValueName), newName);
        }

        /// <summary>
        /// The typed setters store ToString() in the current culture; under a comma-decimal
        /// culture, for example, 1.5f is written as "1,5". The getters parse with the same culture.
        /// </summary>
        public void SetBoolean(string vName, bool value)
        {
            SetValue(vName, value.ToString());
        }

        public void SetFloat(string vName, float value)
        {
            SetValue(vName, value.ToString());
        }

        public void SetInt(string vName, int value)
        {
            SetValue(vName, value.ToString());
        }

        public void SetDateTime(string vName, DateTime value)
        {
            SetValue(vName, value.ToString());
        }

        public bool GetBoolean(int vId)
        {
            return bool.Parse(this[vId]);
        }

        /// <summary>
        /// A missing name parses the default's own text, so GetBoolean("x", true) returns true.
        /// bool.Parse accepts "True" in any letter case and throws FormatException on any other
        /// text.
        /// </summary>
        public bool GetBoolean(string vName, bool defaultValue)
        {
            return bool.Parse(GetValue(vName, defaultValue.ToString()));
        }

        public float GetFloat(int vId)
        {
            return float.Parse(this[vId]);
        }

        public float GetFloat(string vName, float defaultValue)
        {
            return float.Parse(GetValue(vName, defaultValue.ToString()));
        }

        public int GetInt(int vId)
        {
            return int.Parse(this[vId]);
        }

        public int GetInt(string vName, int defaultValue)
        {
            return int.Parse(GetValue(vName, defaultValue.ToString()));
        }
        public DateTime GetDateTime(int vId)
        {
            return DateTime.Parse(this[vId]);
        }

        public DateTime GetDateTime(string vName, DateTime defaultValue)
        {
            return DateTime.Parse(GetValue(vName, defaultValue.ToString()));
        }
    }

    /// <summary>
    /// The whole document: the nameless Head values, then the sections in file order. Section names
    /// may repeat.
    /// </summary>
    public class INIFile
    {
        public ININode Head;
        public List<ININode> Nodes;

        public INIFile()
        {
            Nodes = new List<ININode>();
            Head = new ININode(); // empty head node
        }

        /// <summary>
        /// Head stays null here. Save skips a null Head, while Load builds its files with the
        /// parameterless constructor, so they always have one.
        /// </summary>
        public INIFile(List<ININode> nodes)
        {
            Nodes = nodes;
            Head = null; // clean head node
        }

        public ININode this[int nodeId]
        {
            get { return Nodes[nodeId]; }
            set { Nodes[nodeId] = value; }
        }

        public ININode this[string nodeName]
        {
            get { return this[nodeName, 0]; }
            set { this[nodeName, 0] = value; }
        }

        /// <summary>
        /// number picks among sections with the same name, counting from zero: 0 is the first
        /// [name], 1 the second. A missing pair throws IndexOutOfRangeException instead of
        /// returning null.
        /// </summary>
        public ININode this[string nodeName, int number]
        {
            get
            {
                int id = findIndex(nodeName, number);
                if (id < 0)
                    throw new IndexOutOfRangeException(string.Format("Node '{0}'#{1} not found", nodeName, number));
                return Nodes[id];
            }
            set
            {
                int id = findIndex(nodeName, number);
                if (id < 0)
                    throw new IndexOutOfRangeException(string.Format("Node '{0}'#{1} not found", nodeName, number));
                Nodes[id] = value;
            }
        }

        /// <summary>
        /// Returns the index of the match that comes after skipMatches earlier ones. With nodes [A,
        /// B, A], findIndex("A", 1) skips index 0 and returns 2; findIndex("A", 2) returns -1.
        /// </summary>
        private int findIndex(string name, int skipMatches)
        {
            int skippedMatchesCount = 0;
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Name == name)
                {
                    if (skippedMatchesCount == skipMatches)
                        return i;
                    skippedMatchesCount++;
                }
            }
            return -1;
        }

        public void RemoveNode(string nodeName)
        {
            RemoveNode(nodeName, 0);
        }

        /// <summary>
        /// The occurrence must exist, since RemoveAt(-1) throws.
        /// </summary>
        public void RemoveNode(string nodeName, int number)
        {
            Nodes.RemoveAt(findIndex(nodeName, number));
        }

        public bool IsNodeExists(string nodeName)
        {
            return IsNodeExists(nodeName, 0);
        }

        public bool IsNodeExists(string nodeName, int number)
        {
            return (findIndex(nodeName, number) != -1);
        }

        /// <summary>
        /// Appends even if the name already exists, then returns the new node by looking up the
        /// last occurrence. With two "A" nodes already present, the count becomes 3 and
        /// findIndex("A", 2) finds the node just added.
        /// </summary>
        public ININode AddNode(string name, string comment)
        {
            Nodes.Add(new ININode(name, comment));
            return Nodes[findIndex(name, GetCountOfNodesWithName(name) - 1)];
        }

        public ININode AddNode(string name)
        {
            return AddNode(name, null);
        }

        public int GetCountOfNodesWithName(string nodeName)
        {
            int result = 0;
            foreach (ININode node in Nodes)
                if (node.Name == nodeName)
                    result++;
            return result;
        }
    }

    /// <summary>
    /// Converts between INIFile objects and INI text, streams or files.
    /// </summary>
    public static class ProINI
    {
        /// <summary>
        /// Head values come first with no section header, so a reload puts them back into Head.
        /// Then each node is written in list order. An empty Head and null or empty Nodes write
        /// nothing.
        /// </summary>
        public static void Save(INIFile file, StreamWriter to)
        {
            bool checkHeadNode = (file.Head != null && file.Head.Values.Count > 0);
            bool checkNodes = (file.Nodes != null && file.Nodes.Count > 0);
            if (checkHeadNode)
                writeS(file.Head.Values, to);
            if (checkNodes)
                foreach (ININode node in file.Nodes)
                    writenodeS(node, to);
        }

        /// <summary>
        /// Because reps escapes every '=' inside names and values, a trailing '=' can only be the
        /// separator and means the value is empty. The list entry "foo" is therefore written as
        /// "foo" and is read back as a list value.
        /// </summary>
        private static void writeS(List<INIValue> vals, StreamWriter to)
        {
            string str;
            foreach (INIValue val in vals)
            {
                str = reps(val.Name, false) + "=" + reps(val.Value, false);
                if (val.Comment != null)
                    str += " # " + val.Comment;
                if (val.Comment == null && str.EndsWith("="))
                    str = str.Substring(0, str.Length - 1);
                to.WriteLine(str);
            }
        }

        /// <summary>
        /// Writes the header as "[name]" or "[name] # comment", followed by the entries. A node
        /// with no values writes only the header line.
        /// </summary>
        private static void writenodeS(ININode node, StreamWriter to)
        {
            string str = "[" + reps(node.Name, false) + "]";
            bool noValues = (node.Values == null || node.Values.Count == 0);

            if (node.Comment != null)
                str += " # " + node.Comment;
            to.WriteLine(str);

            if (!noValues)
                writeS(node.Values, to);
        }

        /// <summary>
        /// Writes with Encoding.Default and flushes, but leaves the stream open for the caller.
        /// </summary>
        public static void Save(INIFile file, Stream to)
        {
            StreamWriter sw = new StreamWriter(to, Encoding.Default);
            Save(file, sw);
            sw.Flush();
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The stream is flushed and closed once
        /// writing is done.
        /// </summary>
        public static void Save(INIFile file, string filename)
        {
            FileStream fsw = new FileStream(filename, FileMode.Create, FileAccess.Write);
            Save(file, fsw);
            CloseHandle(fsw);
        }

        /// <summary>
        /// currentNode collects lines until the next '[' header or the end of the text, then is
        /// appended to Nodes. Value lines seen before any header go to Head.
        /// </summary>
        public static INIFile Load(string parse_text)
        {
            INIFile ini = new INIFile();
            ININode currentNode = null; // node, which will be added to INIFile on line terminator
            StringReader reader = new StringReader(parse_text); // String reader
            string line = "see ya in hell"; // string, which contained line data (always initilized)
            byte emptyLineCount = 0; // NO fucking more than 2 line-feeds

            // The loop ends after three empty-or-null reads in a row. ReadLine keeps returning
            // null at the end of the text, so the end always stops it. Three blank lines mid-text
            // stop it too, and the lines after them are not read.
            while (emptyLineCount < 3)
            {
                line = reader.ReadLine();

                if (line == null || line == string.Empty)
                {
                    emptyLineCount++;
                    continue;
                }

                emptyLineCount = 0;

                // Only a '[' in the first column starts a section. An indented header is read as a
                // value or list line.
                if (line[0] == '[') // new INIFile Node, when set add currentNode to INIFile (LINE TERMINATOR)
                {
                    if (currentNode != null)
                    {
                        if (ini.Nodes == null)
                            ini.Nodes = new List<ININode>();
                        ini.Nodes.Add(currentNode);
                    }

                    string comment = null;
                    // "[Gen] # main" gives the name "Gen" and the comment "main".
                    string name = nodeName(line, out comment);

                    // Setup new current node
                    currentNode = new ININode(name, comment);
                    continue;
                }
                // The name is everything before the first '=' and the value everything after it,
                // so "k=a=b" gives the name "k" and the value "a=b". Escaped '=' characters in the
                // file appear as markers here, not as '='.
                if (line.Contains("=")) // line which represents an INI Value
                {
                    string vName = line;
                    string vVal = line;

                    // parse name
                    vName = vName.Substring(0, vName.IndexOf('='));
                    // parse value
                    vVal = vVal.Substring(vName.Length + 1, vVal.Length - (vName.Length + 1));

                    // create an ini value; the comment is split off before '#' is unescaped
                    string vComment;
                    vVal = GetCommentFromValue(vVal, out vComment);
                    INIValue val = new INIValue(reps(vName, true), reps(vVal, true), vComment);

                    if (currentNode != null)
                        // add value to current node
                        currentNode.Values.Add(val);
                    else
                    { // or add value to INIFile Head
                        if (ini.Head == null)
                            ini.Head.Values = new List<INIValue>();
                        ini.Head.Values.Add(val);
                    }

                    continue;
                }

                // Just list value
                if (currentNode != null)
                    currentNode.AddListValue(reps(line, true));
                else
                {
                    if (ini.Head == null)
                        ini.Head = new ININode();
                    // A line without '=' becomes a list entry, named by its whole unescaped text.
                    ini.Head.AddListValue(reps(line, true));
                }
            }

            // Process pather line-feeds, end of file, error reading
            if (currentNode != null)
            {
                // The last section has no header after it, so it is appended here.
                if (ini.Nodes == null)
                    ini.Nodes = new List<ININode>();
                ini.Nodes.Add(currentNode);
            }

            return ini;
        }

        /// <summary>
        /// Removes every '[' and ']', not only the outer pair. Brackets inside the name are stored
        /// escaped, and reps restores them after this step.
        /// </summary>
        private static string nodeName(string l, out string comment)
        {
            comment = null;
            l = l.Replace("[", "").Replace("]", "");
            l = GetCommentFromValue(l, out comment);
            l = reps(l, true);
            return l;
        }

        public static INIFile Load(Stream from, Encoding encd)
        {
            return Load(new StreamReader(from, encd));
        }

        /// <summary>
        /// Reads the whole stream into memory before parsing. The reader is not closed here.
        /// </summary>
        public static INIFile Load(StreamReader from)
        {
            string txt = from.ReadToEnd();
            return Load(txt);
        }

        /// <summary>
        /// Opens the file read-only, parses it, then closes it.
        /// </summary>
        public static INIFile Load(string filename, Encoding encd)
        {
            StreamReader reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), encd);
            INIFile ini = Load(reader);
            CloseHandle(reader.BaseStream);
            return ini;
        }

        /// <summary>
        /// When back is false, '%' is escaped first so that the '%' characters in the markers added
        /// by later replacements are not escaped again. When back is true, "%..%" is restored last
        /// for the same reason. For example, "a=b" is written as "a%..match%b".
        /// </summary>
        private static string reps(string src, bool back)
        {
            if (!back)
                src = src.Replace("%", "%..%")
                    .Replace("=", "%..match%")
                    .Replace("#", "%..sharp%")
                    .Replace("\r", "%..newliner%")
                    .Replace("\n", "%..newline%")
                    .Replace("[", "%..closurer%")
                    .Replace("]", "%..closurel%");
            else
                src = src.Replace("%..match%", "=")
                    .Replace("%..sharp%", "#")
                    .Replace("%..newline%", "\n")
                    .Replace("%..newliner%", "\r")
                    .Replace("%..closurer%", "[")
                    .Replace("%..closurel%", "]")
                    .Replace("%..%", "%");
            return src;
        }

        /// <summary>
        /// Flushes writable streams, then closes and disposes the stream.
        /// </summary>
        public static void CloseHandle(Stream stream)
        {
            if (stream.CanWrite)
                stream.Flush();
            stream.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Splits only at the first '#', so any later '#' stays in the comment. It trims spaces but
        /// not tabs: "  x  #note" gives "  x" and the comment "note". With no '#', the input comes
        /// back unchanged and comment is null.
        /// </summary>
        public static string GetCommentFromValue(string input, out string comment)
        {
            string result = input;
            comment = null;
            if (input.Contains("#"))
            {
                char[] WhiteSpaces = new char[] { ' ' };
                int index = input.IndexOf('#');
                result = input.Substring(0, index).TrimEnd(WhiteSpaces);
                index++;
                comment = input.Substring(index, input.Length - index).TrimStart(WhiteSpaces);
            }
            return result;
        }
    }
}
