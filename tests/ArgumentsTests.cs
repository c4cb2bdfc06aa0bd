/*
 * Checks how MyArgs parses a command line that mixes -, -- and / prefixes, = and : separators,
 * quoted values, a repeated switch and positional values. It also checks the typed getters with
 * their defaults, ReconstructArgs, and the yes/no and number helpers in Utils.
 */
using System;
using CmdLine;
using Stub;
using Xunit;

namespace Tests
{
    public class ArgumentsTests
    {
        static MyArgs Parse()
        {
            // The two ProcessID entries differ only in case, so they count as one switch.
            return new MyArgs(new string[] { "-Install", "setup.msi", "--Upgrade=Replace", "/CurrDir:\"c:\\my dir\"",
                "/ProcessID=42", "/processid=43", "-Uninstall:'2024-05-06'", "last" });
        }

        [Fact]
        public void ParsesSwitchesAndPositionalValues()
        {
            MyArgs args = Parse();

            // A bare switch is "true" and the value after it is positional.
            Assert.Equal("true", args[MyArgs.eParams.Install]);
            // The string indexer finds a switch by its name, here written in lower case.
            Assert.Equal("Replace", args["upgrade"]);
            // Only the first = or : splits, and the enclosing quotes are removed.
            Assert.Equal("c:\\my dir", args[MyArgs.eParams.CurrDir]);
            // A repeated switch keeps its first value.
            Assert.Equal("42", args[MyArgs.eParams.ProcessID]);
            // A switch that is not on the line reads as null.
            Assert.Null(args[MyArgs.eParams.Replace]);
            // A variable index: a literal 0 would convert to eParams.Install.
            int index = 0;
            Assert.Equal("setup.msi", args[index]);
            Assert.Equal("last", args[index + 1]);
            // Reading past the last positional value gives null instead of throwing, and the
            // Stub's printing loop stops on that null.
            Assert.Null(args[index + 2]);
        }

        [Fact]
        public void TypedGettersFallBackToDefaults()
        {
            MyArgs args = Parse();

            Assert.Equal("c:\\my dir", args.GetValueString(MyArgs.eParams.CurrDir, "none"));
            Assert.Equal("none", args.GetValueString(MyArgs.eParams.Replace, "none"));
            Assert.Equal(42, args.GetValueInt(MyArgs.eParams.ProcessID, 7));
            // A value that is not an int, such as the bare switch's "true", falls back to the
            // default.
            Assert.Equal(7, args.GetValueInt(MyArgs.eParams.Install, 7));
            Assert.Equal(new DateTime(2024, 5, 6), args.GetValueDateTime(MyArgs.eParams.Uninstall, DateTime.MinValue));
            Assert.Equal(DateTime.MinValue, args.GetValueDateTime(MyArgs.eParams.CurrDir, DateTime.MinValue));
            Assert.True(args.GetValueBool(MyArgs.eParams.Install, false));
            // A present value that is not a yes word reads as false even when the default is true;
            // only a missing switch gets the default.
            Assert.False(args.GetValueBool(MyArgs.eParams.Upgrade, true));
            Assert.True(args.GetValueBool(MyArgs.eParams.Replace, true));
            // Upgrade's text "Replace" is read as the name of an eParams member.
            Assert.Equal(MyArgs.eParams.Replace, args.GetValueEnum(MyArgs.eParams.Upgrade, MyArgs.eParams.Install));
            Assert.Equal(MyArgs.eParams.Install, args.GetValueEnum(MyArgs.eParams.CurrDir, MyArgs.eParams.Install));
        }

        [Fact]
        public void ReconstructArgsListsSwitchesThenPositionalValues()
        {
            string line = Parse().ReconstructArgs();

            // Names come out in lower case, and each value is double-quoted and followed by a
            // space.
            Assert.Contains("/install=\"true\" ", line);
            Assert.Contains("/currdir=\"c:\\my dir\" ", line);
            Assert.Contains("/processid=\"42\" ", line);
            // Positional values come last, in order, separated by spaces.
            Assert.EndsWith("\" setup.msi last", line);
        }

        [Fact]
        public void UtilsReadYesNoAndNumbers()
        {
            Assert.Null(Utils.CheckBoolDefaultNULL(""));
            Assert.True(Utils.CheckBoolDefaultNULL(" yes "));
            Assert.False(Utils.CheckBoolDefaultNULL("0"));
            Assert.True(Utils.CheckBool("TRUE"));
            Assert.False(Utils.CheckBool(null));
            Assert.True(Utils.CheckBoolDeafultTrue("maybe"));
            Assert.False(Utils.CheckBoolDeafultTrue("No"));
            Assert.Equal(12, Utils.CheckIntDefaultNULL("12"));
            Assert.Null(Utils.CheckIntDefaultNULL("x"));
            // A number beyond the int range gives null.
            Assert.Null(Utils.CheckIntDefaultNULL("99999999999"));
        }
    }
}
