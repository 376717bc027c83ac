/*
 * Rewrites the map script inside an MPQ map archive using user-defined regex macros. Main exports
 * war3map.j to a working file of the same name, gathers each "<pattern> = { replacement }" entry
 * from the script's syntax { } blocks, and wraps each entry in a Defines. It then strips the
 * syntax blocks, applies every Defines in order to the output of the one before, and writes the
 * result back into the archive. StringIndexer locates the delimiters of each entry.
 */
using MpqLib.Mpq;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Defines__
{
    internal class Defines : IDisposable
    {
        public string Find {get;private set;}
        public string Replace { get; private set; }
        Regex Searcher;

        readonly static Regex GroupTags = new Regex("[$]([^$])+[$]{1}");
        string Groupnamer(Match m)
        {
            // Strips the surrounding dollar signs, so "$x$" becomes "<x>" and "(?$x$...)" becomes
            // a .NET named group.
            return "<" + m.Value.Substring(1, m.Value.Length - 2) + ">";
        }
        public Defines(string search, string replace)
        {
            // For " { abc }": s is 2 and e is 7-2-1=4, so Replace is " abc". The character just
            // before the last '}' is dropped.
            int s = replace.IndexOf('{') + 1;
            int e = replace.LastIndexOf('}') - s - 1;
            Find = GroupTags.Replace(search, Groupnamer);
            Replace = replace.Substring(s, e);
        }
        /// <summary>
        /// Each group name of Searcher, including "0" for the whole match, has its $name$
        /// placeholder in Replace filled with that group's captured value.
        /// </summary>
        string Replacer(Match m)
        {
            var groups = m.Groups;
            string[] Names = Searcher.GetGroupNames();
            string temp = Replace;
            foreach (string s in Names)
            {
                temp = temp.Replace("$" + s + "$", groups[s].Value);
                Console.WriteLine("Group found: " + s + " with value: " + groups[s].Value);
            }
            return temp;
        }
        public string ReplaceIn(string text)
        {
            // Searcher must be set before Replace runs, because Replacer reads its group names.
            Searcher = new Regex(Find);
            return Searcher.Replace(text, Replacer);
        }
        public void Dispose()
        {
            Find = null;
            Replace = null;
        }
    }
    class Program
    {
        public static List<Match> Matches = new List<Match>();
        public static List<Defines> Defined = new List<Defines>();
        const string TEMP_FILE = "war3map.j";
        [STAThread]
        static void Main(string[] args)
        {
            string t = "";
            CArchive Map = new CArchive(args.Length > 0 ? args[0] : @"C:\Users\mapmaker\Desktop\Spells.w3x");
            Map.ExportFile(TEMP_FILE, TEMP_FILE);
            var FileMan = new StreamReader(File.Open(TEMP_FILE, FileMode.Open, FileAccess.ReadWrite));
            t = FileMan.ReadToEnd();
            string s = "";
            Regex SyntaxBlock = new Regex("syntax\\s*{\\s*(\\s+<[^>]+>\\s+=\\s+{\\s+[^}]+\\s+})+\\s*}", RegexOptions.Multiline);
            Regex Definition = new Regex("<[^>]+>\\s+=\\s+{\\s+[^}]+\\s+}");
            var SB = new StringBuilder();
            foreach (Match m in SyntaxBlock.Matches(t))
            {
                SB.AppendLine(m.Value);
            }
            s = SB.ToString();
            foreach (Match m in Definition.Matches(s))
            {
                Matches.Add(m);
            }
            foreach (Match m in Matches)
            {
                var tempStr = m.Value;
                var indexer = new StringIndexer(ref tempStr);
                // Only the first '<' and the first '>' are used, so the pattern text itself cannot
                // contain '>'.
                int len = indexer[">"] - indexer["<"] - 1;
                string find = tempStr.Substring(indexer["<"] + 1, len);
                // Everything after the first '=' is kept, braces included, and the Defines
                // constructor trims it.
                string repl = tempStr.Substring(indexer["="] + 1);
                Defined.Add(new Defines(find, repl));
            }
            // Blocks are removed first so later definitions cannot rewrite their own declarations.
            t = SyntaxBlock.Replace(t, "");
            foreach (var def in Defined)
            {
                t = def.ReplaceIn(t);
            }
            // Truncates before writing so no old text remains past the new end.
            FileMan.BaseStream.SetLength(0);
            var fw = new StreamWriter(FileMan.BaseStream);
            fw.WriteLine(t);
            fw.Close();
            Map.RemoveFile(TEMP_FILE);
            Map.ImportFile(TEMP_FILE, TEMP_FILE, 0);
            File.Delete(TEMP_FILE);
        }
    }

    class StringIndexer
    {
        string Indexer;
        public int this[string s]
        {
            get
            {
                return Indexer.IndexOf(s);
            }
        }
        public string this[int s,int e]
        {
            get
            {
                return Indexer.Substring(s, e);
            }
        }
        public string this[int s]
        {
            get
            {
                return Indexer.Substring(s);
            }
            set
            {
                // The value is inserted at index s and nothing is overwritten.
                Indexer = Indexer.Insert(s, value);
            }
        }
        public StringIndexer(ref string s)
        {
            Indexer = s;
        }
    }
}
