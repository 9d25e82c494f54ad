/*
 * Tests run modGWDLI end to end against the stub domain. MakeDomain builds a temporary domain
 * folder holding domain.txt and an import file of "member,list,action" records. RunImport or Run
 * calls Main with console output captured, and each test then checks the printed text and the
 * domain.txt that the stub writes back, read through DomainFile.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Main writes to the console and keeps the connection in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GWDLI.Tests
{
    public class modGWDLITests
    {
        /// <summary>
        /// Main's printed text comes back as a string because Console.Out is swapped for a
        /// StringWriter; the finally restores the old writer even when Main throws, so later output
        /// does not land in this call's buffer.
        /// </summary>
        private static string Run(params string[] CmdArgs)
        {
            TextWriter oldOut = Console.Out;
            StringWriter tmpOut = new StringWriter();
            Console.SetOut(tmpOut);
            try
            {
                modGWDLI.Main(CmdArgs);
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            return tmpOut.ToString();
        }

        // Writes a domain and an import file into a new temporary folder and returns the folder.
        private static string MakeDomain(params string[] ImportLines)
        {
            // A random name gives each call its own folder, so one test's edits to domain.txt
            // never reach another test.
            string DomainPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(DomainPath);
            // Domain CORP has users alice and bob, list sales holding alice, and an empty list
            // staff; the expected output and file tails below depend on this layout.
            File.WriteAllLines(Path.Combine(DomainPath, "domain.txt"), new string[] { "domain CORP", "user alice", "user bob", "list sales", "  alice", "list staff" });
            File.WriteAllLines(Path.Combine(DomainPath, "import.txt"), ImportLines);
            return DomainPath;
        }

        private static string RunImport(string DomainPath, params string[] Options)
        {
            // Extra options go after -d and -f, so RunImport(path, "-c") passes "-d path -f
            // path/import.txt -c".
            string[] CmdArgs = new string[] { "-d", DomainPath, "-f", Path.Combine(DomainPath, "import.txt") };
            return Run(CmdArgs.Concat(Options).ToArray());
        }

        private static string DomainFile(string DomainPath)
        {
            // Lines are joined with "|" so one EndsWith can check a whole file; the trailing "|"
            // comes from WriteAllLines, which ends the last line with a newline too.
            return File.ReadAllText(Path.Combine(DomainPath, "domain.txt")).Replace(Environment.NewLine, "|");
        }

        [Fact]
        public void MissingOptionsPrintErrorsAndUsage()
        {
            string Output = Run();

            Assert.Contains("ERROR: Domain Path Missing", Output);
            Assert.Contains("ERROR: Import File Name Missing", Output);
            Assert.Contains("GWDLI -d [domainpath] -f [filename] -l [filename] -c", Output);
            // With either required option missing, usage is expected and nothing is printed about
            // the domain, so Main stops before connecting.
            Assert.DoesNotContain("Domain Path: ", Output);
        }

        [Fact]
        public void CheckArgsReadsOptions()
        {
            // Upper-case options are accepted, and the stray "x" between them is skipped without
            // an error.
            modGWDLI.ParamStruct Params = modGWDLI.CheckArgs(new string[] { "-D", "Dom", "x", "-F", "In.txt", "-L", "Log.txt", "-C" });
            Assert.Equal("Dom", Params.DomainPath);
            Assert.Equal("In.txt", Params.ImportFile);
            Assert.Equal("Log.txt", Params.LogFile);
            Assert.True(Params.IgnoreErrors);

            // A trailing -d ends parsing; a trailing -l is skipped.
            Params = modGWDLI.CheckArgs(new string[] { "-f", "in.txt", "-d" });
            Assert.Equal("in.txt", Params.ImportFile);
            Assert.Equal("", Params.DomainPath);
            Params = modGWDLI.CheckArgs(new string[] { "-c", "-l" });
            Assert.Equal("", Params.LogFile);
            Assert.True(Params.IgnoreErrors);

            // A leading backslash has the current directory put in front: run from C:\work,
            // "\in.txt" becomes "C:\work\in.txt"; without -c, IgnoreErrors stays false.
            Params = modGWDLI.CheckArgs(new string[] { "-f", "\\in.txt" });
            Assert.Equal(Environment.CurrentDirectory + "\\in.txt", Params.ImportFile);
            Assert.False(Params.IgnoreErrors);
        }

        [Fact]
        public void ConnectsToTheDomainFolder()
        {
            string Output = RunImport(MakeDomain());
            Assert.Contains("Connected to GroupWise Domain: CORP", Output);
            Assert.Contains("Total Entries: 0 Errors: 0", Output);

            // This folder has no domain.txt, so the stub's read throws and Main is expected to
            // report that there is no connection.
            string EmptyPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(EmptyPath);
            Output = Run("-d", EmptyPath, "-f", "import.txt");
            Assert.Contains("ERROR: No Domain Connection, Cannot Continue!", Output);
            Assert.DoesNotContain("Connected", Output);
        }

        [Fact]
        public void AddsUsersAndListsToLists()
        {
            // The action is matched in any case (add, ADD), and a list can join another list, as
            // sales joins staff; records are echoed numbered from 1.
            string DomainPath = MakeDomain("bob,sales,add", "sales,staff,ADD");
            string Output = RunImport(DomainPath);
            Assert.Contains("1 bob,sales,add" + Environment.NewLine + "2 sales,staff,ADD" + Environment.NewLine, Output);
            Assert.Contains("Total Entries: 2 Errors: 0", Output);
            // Commit appends, so bob comes after alice in sales.
            Assert.EndsWith("list sales|  alice|  bob|list staff|  sales|", DomainFile(DomainPath));
        }

        [Fact]
        public void RemovesMembersFromLists()
        {
            string DomainPath = MakeDomain("alice,sales,Remove");
            string Output = RunImport(DomainPath);
            Assert.Contains("1 alice,sales,Remove" + Environment.NewLine, Output);
            Assert.EndsWith("list sales|list staff|", DomainFile(DomainPath));
        }

        [Fact]
        public void FailingRecordsHaltOrContinue()
        {
            // Every record but the last fails in its own way: zed is neither user nor list, none
            // is no list, alice is already in sales, move is no action, and bob is not in sales.
            string DomainPath = MakeDomain("zed,sales,add", "bob,none,add", "alice,sales,add", "bob,sales,move", "bob,sales,remove", "bob,staff,add");
            string Before = DomainFile(DomainPath);
            string Output = RunImport(DomainPath);
            Assert.Contains("1 zed,sales,add - Object Not Found", Output);
            // The halt message repeats the stub's exception text, and the halt comes before any
            // totals, before record 2 and before any write to domain.txt.
            Assert.Contains("ERROR: Distribution list not found on record 1", Output);
            Assert.DoesNotContain("Total Entries", Output);
            Assert.DoesNotContain("2 bob", Output);
            Assert.Equal(Before, DomainFile(DomainPath));
            // The halted run has let go of the import file, so it can be written again.
            File.AppendAllText(Path.Combine(DomainPath, "import.txt"), "");

            // With -c every record runs, and the total counts 5 failures out of 6 entries.
            Output = RunImport(DomainPath, "-c");
            Assert.Contains("2 bob,none,add - Object Not Found", Output);
            Assert.Contains("3 alice,sales,add - Error adding (may already be a member)", Output);
            Assert.Contains("4 bob,sales,move - Error Unknown Action", Output);
            // A failed remove prints the record followed by " - ", with no fixed wording checked
            // after it.
            Assert.Contains("5 bob,sales,remove - ", Output);
            Assert.Contains("6 bob,staff,add" + Environment.NewLine, Output);
            Assert.Contains("Total Entries: 6 Errors: 5", Output);
            // Only record 6 changed the file, adding bob to staff.
            Assert.EndsWith("list staff|  bob|", DomainFile(DomainPath));

            // Without -c, a duplicate add halts with the stub's DLMembers.Add message.
            Assert.Contains("ERROR: Error adding object to DLMembers collection on record 1", RunImport(MakeDomain("alice,sales,add")));
        }

        [Fact]
        public void WritesFailingAndBadRecordsToTheLog()
        {
            string DomainPath = MakeDomain("bob,none,add", "no comma", "zed,sales,add");
            string LogPath = Path.Combine(DomainPath, "errors.log");
            RunImport(DomainPath, "-l", LogPath, "-c");
            Assert.Equal(new string[] { "1 bob,none,add - Object Not Found", "BAD RECORD, LINE #2", "2 zed,sales,add - Object Not Found" }, File.ReadAllLines(LogPath));
        }

        [Fact]
        public void ReportsBadRecordsAndAMissingImportFile()
        {
            // A blank line is dropped silently; it counts neither as a bad record nor as an entry.
            string DomainPath = MakeDomain("no comma", "", "bob,sales,add");
            string Output = RunImport(DomainPath);
            // A bad line is reported by its file line number (1), while the next good line becomes
            // record 1.
            Assert.Contains("BAD RECORD, LINE #1" + Environment.NewLine + "1 bob,sales,add", Output);
            Assert.DoesNotContain("LINE #2", Output);
            Assert.Contains("Total Entries: 1 Errors: 0", Output);

            File.Delete(Path.Combine(DomainPath, "import.txt"));
            string LogPath = Path.Combine(DomainPath, "errors.log");
            // With the import file deleted, the run is expected to print an error rather than
            // throw out of Main.
            Assert.Contains("ERROR: Could not find file", RunImport(DomainPath, "-l", LogPath));
            // The log of a run that could not read its import file is closed too.
            File.AppendAllText(LogPath, "");
        }
    }
}
