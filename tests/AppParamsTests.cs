/*
 * Checks AppParams.LoadFromFile, which reads the RunFile and VersionFile elements from an XML file
 * and reports failure as a null result plus error text.
 */
extern alias DL;
using System.IO;
using DL::Downloader;
using Xunit;

namespace Tests
{
    public class AppParamsTests
    {
        [Fact]
        public void LoadsRunAndVersionFileFromXml()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<AppParams><RunFile>run.exe</RunFile><VersionFile>version.txt</VersionFile></AppParams>");

            string error;
            AppParams app = AppParams.LoadFromFile(file, out error);

            // Success leaves the error as an empty string, not null.
            Assert.Equal("", error);
            Assert.Equal("run.exe", app.RunFile);
            Assert.Equal("version.txt", app.VersionFile);
        }

        [Fact]
        public void GivesNullAndErrorTextForMissingOrBadFile()
        {
            string error;
            Assert.Null(AppParams.LoadFromFile(Path.Combine(Path.GetTempPath(), "no-such-app-params.xml"), out error));
            // A missing file gives error text naming the exception type, while the truncated XML
            // below gives a fixed message instead.
            Assert.Contains("FileNotFoundException", error);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<AppParams><RunFile>");
            Assert.Null(AppParams.LoadFromFile(file, out error));
            Assert.Equal("Could not load app file", error);
        }
    }
}
