/*
 * Checks the INI reader and writer. A round trip through a file must keep names and values that
 * contain '=', brackets, '%' and line breaks, along with comments, entries before the first
 * section, name-only list entries and repeated sections. Parsing text directly checks where
 * reading stops and what the getters return for missing names.
 */
using System;
using System.IO;
using System.Text;
using Lanrolia;
using Xunit;

namespace WhiteSnake.Tests
{
    public class INITests
    {
        [Fact]
        public void SaveThenLoad_KeepsEscapesCommentsHeadListsAndDuplicateNodes()
        {
            const string name = "a=b [x] %y%";
            INIFile ini = new INIFile();
            ini.Head.AddValue("top", "1");
            ini.Head.AddListValue("x=[%]");
            ININode node = ini.AddNode(name, "node note");
            node.AddValue("k=1", "v=%2[3]\r\nnext");
            // Text after '#' in a value comes back as that value's comment, as the asserts on max
            // below expect.
            node.AddValue("max", "5 # limit");
            node.AddListValue("listed");
            node.Values.Add(new INIValue("lang", "C# 7", "note"));
            ini.AddNode(name).AddValue("second", "2");

            string file = WindowTests.TempFile("config.ini", "", Encoding.ASCII);
            ProINI.Save(ini, file);
            INIFile back = ProINI.Load(file, Encoding.Default);

            Assert.Equal("1", back.Head["top"]);
            Assert.True(back.Head.IsValueExists("x=[%]"));
            // Two sections share the name; the second is reached with index 1.
            Assert.Equal(2, back.GetCountOfNodesWithName(name));
            Assert.Equal("node note", back[name].Comment);
            Assert.Equal("v=%2[3]\r\nnext", back[name]["k=1"]);
            Assert.Equal("5", back[name]["max"]);
            Assert.Equal("limit", back[name].GetComment("max"));
            Assert.Equal("", back[name]["listed"]);
            Assert.Equal("C# 7", back[name]["lang"]);
            Assert.Equal("note", back[name].GetComment("lang"));
            Assert.Equal("2", back[name, 1]["second"]);
        }

        [Fact]
        public void Load_ReadsHeadAndOccurrencesAndStopsAfterThreeBlankLines()
        {
            // The two blank lines before the second [A] are read past, but the three before [C]
            // end the reading, so C is never loaded.
            INIFile ini = ProINI.Load("head=1\nlisted\n[A]\nx=1\n\n\n[A] # again\ny=2\n\n\n\n[C]\nz=3\n");
            Assert.Equal("1", ini.Head["head"]);
            Assert.True(ini.Head.IsValueExists("listed"));
            Assert.Equal("1", ini["A"]["x"]);
            Assert.Equal("2", ini["A", 1]["y"]);
            Assert.Equal("again", ini["A", 1].Comment);
            Assert.False(ini.IsNodeExists("C"));
            // Only indexes 0 and 1 exist for A.
            Assert.Throws<IndexOutOfRangeException>(() => ini["A", 2]);
        }

        [Fact]
        public void Getters_GiveTheDefaultForMissingNames()
        {
            ININode node = ProINI.Load("[General]\nnum=7\n")["General"];
            Assert.Null(node["missing"]);
            Assert.Equal("d", node.GetValue("missing", "d"));
            Assert.Equal(7, node.GetInt("num", 0));
            Assert.Equal(3, node.GetInt("missing", 3));
            Assert.True(node.GetBoolean("missing", true));
            Assert.Equal(1.5f, node.GetFloat("missing", 1.5f));
        }
    }
}
