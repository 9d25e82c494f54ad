using System;
using System.IO;
using Xunit;

// Main writes to the console and keeps the connection in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GWDLI.Tests
{
    public class modGWDLITests
    {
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

        [Fact]
        public void MissingOptionsPrintErrorsAndUsage()
        {
            string Output = Run();

            Assert.Contains("ERROR: Domain Path Missing", Output);
            Assert.Contains("ERROR: Import File Name Missing", Output);
            Assert.Contains("GWDLI -d [domainpath] -f [filename] -l [filename] -c", Output);
            Assert.DoesNotContain("Domain Path: ", Output);
        }

        [Fact]
        public void CheckArgsReadsOptions()
        {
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

            Params = modGWDLI.CheckArgs(new string[] { "-f", "\\in.txt" });
            Assert.Equal(Environment.CurrentDirectory + "\\in.txt", Params.ImportFile);
            Assert.False(Params.IgnoreErrors);
        }
    }
}
