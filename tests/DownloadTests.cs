/*
 * Runs DownloadUtils.DownloadFile against a local TestServer and checks the written file byte for
 * byte. The cases are a plain download with progress, waited and unwaited asynchronous calls,
 * resuming a partial file, the static proxy hook, a server that ignores Range, a retry after a
 * dropped connection, a body without a length, a refused connection and cancelling.
 * RecordingProgress records each callback and sets Done when either finish callback runs, so
 * asynchronous tests can wait for the end.
 */
extern alias DL;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DL::Downloader;
using Xunit;

namespace Tests
{
    class RecordingProgress : IDLProgress
    {
        public bool Started;
        public long LastProgress;
        public bool Finished;
        public bool CancelOnProgress;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public void Initialize(int inThreadIndex, int inItemIndex) { }
        public void Start(string inName, int inThreadIndex, long inMax) { Started = true; }
        /// <summary>
        /// With CancelOnProgress set, Cancel turns true at the first progress report, so the
        /// download stops before its next chunk.
        /// </summary>
        public void SetProgress(int inThreadIndex, int inItemIndex, long inCurr) { LastProgress = inCurr; Cancel = CancelOnProgress; }
        public void FinishSuccess(double inSizeMB, int inThreadIndex, int inItemIndex) { Finished = true; Done.Set(); }
        public void FinishError(string inError, int inThreadIndex, int inItemIndex) { Error = inError; Done.Set(); }
        public bool Cancel { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    // One class: SetProxyHandler is static.
    public class DownloadTests
    {
        const int kSize = 100000;

        static string NewFile()
        {
            // Only a unique path: no file is created, so a download starts empty unless the test
            // writes a partial file first.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        static bool Download(TestServer inServer, string inFile, bool inWithContinue, IDLProgress inProgress, out string outError)
        {
            // Both asynchronous flags are false, so the call returns after the download ends and
            // tests can read the file straight away.
            return DownloadUtils.DownloadFile(0, 0, inServer.Url + "file", inFile, false, false, inWithContinue, inProgress, out outError);
        }

        [Fact]
        public void DownloadsAndReportsProgress()
        {
            using (TestServer server = new TestServer(kSize))
            {
                string file = NewFile();
                RecordingProgress progress = new RecordingProgress();
                string error;
                Assert.True(Download(server, file, false, progress, out error));
                Assert.Equal(server.Data, File.ReadAllBytes(file));
                Assert.True(progress.Started && progress.Finished);
                // The last progress report equals the full size, kSize bytes.
                Assert.Equal(kSize, progress.LastProgress);
            }
        }

        [Fact]
        public void WaitedFailureGivesErrorText()
        {
            using (TestServer server = new TestServer(kSize))
            {
                string error;
                // Asynchronous with waiting still blocks and returns the failure, here the
                // server's 404, and a null progress object is accepted.
                Assert.False(DownloadUtils.DownloadFile(0, 0, server.Url + "missing", NewFile(), true, true, false, null, out error));
                Assert.Contains("404", error);
            }
        }

        [Fact]
        public void AsyncWithoutWaitReturnsAtOnce()
        {
            using (TestServer server = new TestServer(kSize))
            {
                string file = NewFile();
                RecordingProgress progress = new RecordingProgress();
                string error;
                // Asynchronous without waiting returns true at once; the outcome arrives through
                // the callbacks, so the test waits up to 30 seconds on Done.
                Assert.True(DownloadUtils.DownloadFile(0, 0, server.Url + "file", file, true, false, true, progress, out error));
                Assert.True(progress.Done.Wait(30000));
                Assert.True(progress.Success);
                Assert.Equal(server.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void ResumesPartialFile()
        {
            using (TestServer server = new TestServer(kSize))
            {
                string file = NewFile();
                // The first 30000 correct bytes are already on disk, so resuming only needs the
                // rest.
                File.WriteAllBytes(file, server.Data.AsSpan(0, 30000).ToArray());
                string error;
                Assert.True(Download(server, file, true, null, out error));
                // The existing file length becomes the Range start: 30000 bytes on disk gives
                // bytes=30000-.
                Assert.Equal("bytes=30000-", server.LastRange);
                Assert.Equal(server.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void ProxyHandlerSeesEveryRequest()
        {
            using (TestServer server = new TestServer(kSize))
            {
                Uri seen = null;
                DownloadUtils.SetProxyHandler = delegate (HttpWebRequest ioRequest) { seen = ioRequest.RequestUri; };
                try
                {
                    string error;
                    Assert.True(Download(server, NewFile(), false, null, out error));
                    Assert.Equal(new Uri(server.Url + "file"), seen);
                }
                finally
                {
                    // Reset in finally because the handler is static and would otherwise hook
                    // every later download.
                    DownloadUtils.SetProxyHandler = null;
                }
            }
        }

        [Fact]
        public void ResumeFromServerIgnoringRangeStartsOver()
        {
            using (TestServer server = new TestServer(kSize) { IgnoreRange = true })
            {
                string file = NewFile();
                // The file holds 30000 zero bytes. The server answers with the whole 100000-byte
                // body, so appending would give 130000 bytes, and a match proves the file was
                // started over.
                File.WriteAllBytes(file, new byte[30000]);
                string error;
                Assert.True(Download(server, file, true, null, out error));
                Assert.Equal(server.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void RetryResumesAfterDroppedConnection()
        {
            using (TestServer server = new TestServer(kSize) { DropFirstAt = 40000 })
            {
                string file = NewFile();
                string error;
                Assert.True(Download(server, file, true, null, out error), error);
                // The first response stops after 40000 bytes, so the retry asks for bytes=40000-
                // and two requests are made in all.
                Assert.Equal(2, server.Requests);
                Assert.Equal("bytes=40000-", server.LastRange);
                Assert.Equal(server.Data, File.ReadAllBytes(file));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task DownloadWithoutLengthSucceeds(bool inWithContinue)
        {
            using (TestServer server = new TestServer(kSize) { Chunked = true })
            {
                string file = NewFile();
                string error;
                // The download runs on a task raced against a 30-second delay, so if it never sees
                // the end of a length-less body the test fails instead of hanging.
                Task<bool> download = Task.Run(() => Download(server, file, inWithContinue, null, out error));
                Assert.Same(download, await Task.WhenAny(download, Task.Delay(30000)));
                Assert.True(await download);
                Assert.Equal(server.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void NetworkFailureKeepsPartialFile()
        {
            TestServer server = new TestServer(kSize);
            // Disposing closes the listener, so the download meets a connection failure.
            server.Dispose();
            string file = NewFile();
            File.WriteAllBytes(file, new byte[30000]);
            string error;
            Assert.False(Download(server, file, true, null, out error));
            // The 30000 bytes already on disk are left as they were, ready for a later resume.
            Assert.Equal(30000, new FileInfo(file).Length);
        }

        [Fact]
        public async Task CancelEndsResuming()
        {
            using (TestServer server = new TestServer(kSize))
            {
                string file = NewFile();
                RecordingProgress progress = new RecordingProgress() { CancelOnProgress = true };
                string error;
                Task<bool> download = Task.Run(() => Download(server, file, true, progress, out error));
                Assert.Same(download, await Task.WhenAny(download, Task.Delay(30000)));
                Assert.False(await download);
                // Only one request was made: a cancelled download is not retried.
                Assert.Equal(1, server.Requests);
            }
        }
    }
}
