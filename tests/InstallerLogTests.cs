/*
 * Tests InstLogger through the text it writes: the trace line format, a format string that does
 * not fit its arguments, exception traces, verbose traces switched on by SetLoggerPath's second
 * argument, the Stub's console output and start trace, and the hard traces still written after
 * DisableLog. ByNameOrderer sorts test cases by method name, so the A_, B_ and C_ prefixes fix the
 * run order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SurveyToGo.Installer;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    // The logger is one per process, keeps its first path and cannot be enabled again once
    // disabled: the tests that write it share one folder and run in name order.
    [TestCaseOrderer("Tests.ByNameOrderer", "Tests")]
    public class InstallerLogTests
    {
        /// <summary>
        /// Created once for the class, so the tests and the Stub all write the same STGLog.txt.
        /// </summary>
        static readonly string sDir = Directory.CreateTempSubdirectory("instlog").FullName;
        static readonly string sLogFile = Path.Combine(sDir, "STGLog.txt");

        [Fact]
        public void A_TracesComeBackFromGetAllLogs()
        {
            InstLogger.SetLoggerPath(sLogFile, false);
            InstLogger.AddTrace("hello {0}", 1);
            // The format asks for a second argument that is not given; the line is written
            // unformatted behind asterisks instead of throwing.
            InstLogger.AddTrace("bad {1}", 0);
            InstLogger.AddExceptionTrace(new InvalidOperationException("boom"));
            InstLogger.AddVerboseTrace("quiet");
            // Same path again, now with true, after which verbose traces are written.
            InstLogger.SetLoggerPath(sLogFile, true);
            InstLogger.AddVerboseTrace("loud");

            string log = InstLogger.GetAllLogs();
            // A line is date|time, a tab, PPCTRACE, a tab, then the message.
            Assert.Matches(@"(?m)^\d{4}-\d\d-\d\d\|\d\d:\d\d:\d\d\tPPCTRACE\thello 1\r?$", log);
            Assert.Contains("\t**** bad {1}", log);
            Assert.Contains("\t*************Exception :System.InvalidOperationException: boom", log);
            Assert.DoesNotContain("quiet", log);
            Assert.Contains("\tloud", log);
        }

        [Fact]
        public void B_StubPrintsSwitchesAndLogsCommandLine()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured for the comparison and restored in finally so later tests
            // print normally.
            Console.SetOut(output);
            try
            {
                Stub.Program.Main(new string[] { "/Install", "/CurrDir=" + sDir, "-ProcessID:42", "setup.msi" });
            }
            finally
            {
                Console.SetOut(console);
            }

            // One line per eParams member in declaration order, absent ones empty, then the
            // positional value and a final newline.
            string expected = string.Join(Environment.NewLine, "Install=true", "Uninstall=", "Upgrade=", "Replace=",
                "CurrDir=" + sDir, "ProcessID=42", "setup.msi", "");
            Assert.Equal(expected, output.ToString());
            // The Stub's start trace is the newest line of the shared log.
            string started = File.ReadAllLines(sLogFile).Last();
            Assert.Contains("\tStub started: /", started);
            Assert.Contains("/processid=\"42\" ", started);
            Assert.EndsWith("\" setup.msi", started);
        }

        [Fact]
        public void C_DisabledLogWritesOnlyHardTraces()
        {
            InstLogger.SetLoggerPath(sLogFile, true);
            InstLogger.DisableLog();
            // After DisableLog, plain and verbose traces are dropped even with verbose on.
            InstLogger.AddTrace("soft");
            InstLogger.AddVerboseTrace("verbose");
            InstLogger.AddTraceHard("hard {0}", 2);
            InstLogger.AddExceptionTraceHard("Setup", new InvalidOperationException("bang"));
            InstLogger.AddTrace("soft again");

            string log = InstLogger.GetAllLogs();
            Assert.DoesNotContain("soft", log);
            Assert.DoesNotContain("verbose", log);
            Assert.Contains("\thard 2", log);
            Assert.Contains("\t*************Setup Exception :System.InvalidOperationException: bang", log);
        }
    }
}
