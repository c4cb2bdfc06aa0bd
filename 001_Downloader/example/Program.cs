/*
 * Command-line example that downloads the URL in the first argument to the file in the second,
 * resuming a partial file when a third argument is /continue. ConsoleProgress receives
 * DownloadUtils' callbacks, prints the start, each progress count and the finished size, and keeps
 * any error text for Main to print.
 */
using System;
using Downloader;

namespace Example
{
    /// <summary>
    /// Prints what DownloadUtils reports about the download.
    /// </summary>
    class ConsoleProgress : IDLProgress
    {
        public void Initialize(int inThreadIndex, int inItemIndex)
        {
        }
        public void Start(string inName, int inThreadIndex, long inMax)
        {
            Console.WriteLine("Start {0}: {1} bytes", inName, inMax);
        }
        public void SetProgress(int inThreadIndex, int inItemIndex, long inCurr)
        {
            Console.WriteLine("Progress: {0} bytes", inCurr);
        }
        public void FinishSuccess(double inSizeMB, int inThreadIndex, int inItemIndex)
        {
            Console.WriteLine("Finished: {0}", inSizeMB);
        }
        public void FinishError(string inError, int inThreadIndex, int inItemIndex)
        {
            // Not printed here; Main prints it after the download returns false.
            Error = inError;
        }
        /// <summary>
        /// Always false, so this example never stops a download part way.
        /// </summary>
        public bool Cancel { get { return false; } }
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    class Program
    {
        // Usage: Example <url> <file> [/continue]
        static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a failed download, 0 for success.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example <url> <file> [/continue]");
                return 2;
            }
            ConsoleProgress progress = new ConsoleProgress();
            string error;
            bool withContinue = args.Length > 2 && args[2] == "/continue";
            bool success = DownloadUtils.DownloadFile(0, 0, args[0], args[1], false, false, withContinue, progress, out error);
            // Each format uses only one of the two arguments: {0}, the file, on success, or {1},
            // the text FinishError stored, on failure.
            Console.WriteLine(success ? "Downloaded {0}" : "Failed: {1}", args[1], progress.Error);
            return success ? 0 : 1;
        }
    }
}
