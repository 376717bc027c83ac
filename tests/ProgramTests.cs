/*
 * Tests run the program's entry point on a copy of a map archive and read the rewritten files back
 * through CArchive, and they check that one Defines pattern rewrites each match in a string.
 */
using MpqLib.Mpq;
using System;
using System.IO;
using Xunit;

namespace Defines__
{
    public class ProgramTests
    {
        [Fact]
        public void MainRewritesTheMapsScript()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string map = Path.Combine(folder, "Spells.w3x");
            // The entry point gets this copy's path, and the test reads back from the same file,
            // so the fixture beside the test binary is never changed.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Spells.w3x"), map);

            // Main is static, so the target is null; the outer array holds one argument, the
            // string[] args.
            typeof(Defines).Assembly.EntryPoint.Invoke(null, new object[] { new[] { map } });

            var archive = new CArchive(map);
            archive.ExportFile("war3map.j", Path.Combine(folder, "war3map.j"));
            archive.ExportFile("war3map.w3e", Path.Combine(folder, "war3map.w3e"));
            string script = File.ReadAllText(Path.Combine(folder, "war3map.j"));
            Assert.DoesNotContain("syntax", script);
            Assert.Contains("set i = i + 1", script);
            Assert.Contains("call BJDebugMsg(\"hi\")", script);
            // Another file from the same archive must still read exactly "terrain\n" after the
            // run.
            Assert.Equal("terrain\n", File.ReadAllText(Path.Combine(folder, "war3map.w3e")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DefinesFillsGroupsInEveryMatchOnly()
        {
            var def = new Defines("(?$a$\\w+) to (?$b$\\w+)", " { $b$ from $a$ }");

            // "x to y" and "v to w" each match, "left" does not, and the "; " between matches
            // stays, which gives the double space before "w".
            Assert.Equal(" y from x;  w from v; left", def.ReplaceIn("x to y; v to w; left"));
        }
    }
}
