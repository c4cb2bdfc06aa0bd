/*
 * Downloads a URL over HTTP into a local file, either in one pass or in a resumable loop that
 * appends using byte ranges, and reports its stages through an IDLProgress. DownloadFile packs the
 * arguments into a DLDetails, substituting DLProgressDummy when no progress object is given, and
 * runs the chosen worker on the calling thread or on a background thread. The workers call
 * Initialize, then Start once a response arrives, SetProgress as bytes arrive, and FinishSuccess
 * or FinishError at the end. The caller reads the outcome back from Progress.Success and
 * Progress.Error. SetProxyHandler is a static hook, shared by all downloads, that can adjust each
 * request before it is sent.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;

namespace Downloader
{
    public class DownloadUtils
    {
        /// <summary>
        /// Signature of the hook that may change a request's proxy or other settings after the
        /// default proxy and credentials are applied.
        /// </summary>
        public delegate void SetProxyValuesHandler(HttpWebRequest ioRequest);

        /// <summary>
        /// Bytes asked for per Read; a read can return fewer, and the loops write only what came
        /// back.
        /// </summary>
        const int kBufferSize = 4096;
        /// <summary>
        /// Static and shared across threads; while null, requests keep the system default proxy
        /// with the default credentials.
        /// </summary>
        public static SetProxyValuesHandler SetProxyHandler = null;

        /// <summary>
        /// Single-pass download. It takes an object so it can serve as a ParameterizedThreadStart;
        /// obj must be a DLDetails with a Progress set, or the first member access throws.
        /// </summary>
        public static void DoDownload(object obj)
        {
            DLDetails data = obj as DLDetails;
            data.Progress.Initialize(data.ThreadIndex, data.ItemIndex);

            bool success = false;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(data.URL);
            // Failures while setting up the proxy are swallowed, so the request still goes out
            // with whatever settings it already had.
            try
            {
                webRequest.Proxy = WebRequest.DefaultWebProxy;
                webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

                // Stream reads are given the same time limit as the connection itself.
                webRequest.ReadWriteTimeout = webRequest.Timeout;

                if (SetProxyHandler != null)
                   SetProxyHandler(webRequest);
            }
            catch
            {
                
            }
            try
            {
                int fileSize = 0;
                // File.Create truncates an existing file, so this method never resumes. The file
                // is created before the request is sent, so a failed request still leaves an empty
                // file behind.
                using (Stream localFile = File.Create(data.FileName))
                {
                    try
                    {
                        // GetResponse throws WebException for error status codes and for network
                        // failures; the inner catch reports these through FinishError.
                        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                        int done = 0;
                        bool readFailed = false;
                        // ContentLength is -1 when the server sends no length; then the whole
                        // stream, read without error, is the file.
                        fileSize = (int)webResponse.ContentLength;
                        // fileSize may still be -1 here, and Start receives it unchanged.
                        data.Progress.Start(data.FileName, data.ThreadIndex, fileSize);
                        using (Stream stream = webResponse.GetResponseStream())
                        {
                            int bytesSize;
                            byte[] downBuffer = new byte[kBufferSize];
                            bytesSize = stream.Read(downBuffer, 0, kBufferSize);
                            // Cancel is polled once per buffer, so a cancel takes effect after the
                            // current read returns, and the partial file is kept.
                            while (bytesSize > 0 && !data.Progress.Cancel)
                            {
                                localFile.Write(downBuffer, 0, bytesSize);
                                done += bytesSize;
                                // Progress is reported after each buffer, with no throttling.
                                data.Progress.SetProgress(data.ThreadIndex, data.ItemIndex, done);
                                try
                                {
                                    bytesSize = stream.Read(downBuffer, 0, kBufferSize);
                                }
                                catch (Exception exc)
                                {
                                    // A read error ends the loop as if the stream had ended.
                                    // readFailed stops an unknown length from being replaced by
                                    // the count read so far, so such a transfer is not counted as
                                    // a success.
                                    bytesSize = 0;
                                    readFailed = true;
                                    data.Progress.FinishError(exc.ToString(), data.ThreadIndex, data.ItemIndex);
                                }

                            }
                            localFile.Close();
                            stream.Close();
                        }
                        webResponse.Close();
                        // Example: with no length header and 50,000 bytes read cleanly, fileSize
                        // becomes 50000, which equals done, so success is true.
                        if (fileSize < 0 && !readFailed) fileSize = done;
                        // If the transfer is cancelled, or ends short with no read error, neither
                        // FinishSuccess nor FinishError is called.
                        success = data.Progress.Cancel == false && fileSize == done;
                    }
                    catch (Exception exc)
                    {
                        // Errors from GetResponse or from writing to disk end up here, and the
                        // using block then closes the local file.
                        data.Progress.Success = false;
                        data.Progress.FinishError(exc.ToString(), data.ThreadIndex, data.ItemIndex);
                    }
                }
                // FinishSuccess runs only after the using block has closed the local file.
                if (success)
                {
                    data.Progress.Success = true;
                    // Integer division: a 3,500,000-byte file reports 3, and any file under 1 MiB
                    // reports 0.
                    data.Progress.FinishSuccess(fileSize / 1024 / 1024, data.ThreadIndex, data.ItemIndex);
                }
            }
            catch (Exception exc)
            {
                // Catches failures from File.Create itself, such as a missing folder or a file
                // locked by another process.
                data.Progress.Success = false;
                data.Progress.FinishError(exc.ToString(), data.ThreadIndex, data.ItemIndex);
             
            }

        }

        /// <summary>
        /// Each loop pass asks for the bytes after the part already on disk and appends them. The
        /// loop stops after a success, a cancel, after 3 failures in a row (any bytes received
        /// reset this count), or after 20 failures in total.
        /// </summary>
        public static void DoDownloadWithContinue(object obj)
        {
            bool success = false;

            DLDetails data = obj as DLDetails;
            data.Progress.Initialize(data.ThreadIndex, data.ItemIndex);
            int tries = 0;
            int overAllTries = 0;

            bool downloaded = false;
            
            while (!downloaded && tries < 3 && overAllTries < 20 && !data.Progress.Cancel)
            {
                // Each pass sends a request of its own, as a request cannot be sent twice.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(data.URL);
                try
                {
                    webRequest.Proxy = WebRequest.DefaultWebProxy;
                    webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

                    if (SetProxyHandler != null) 
                        SetProxyHandler(webRequest);

                }
                catch { }

                try
                {
                    FileInfo tempFile = new FileInfo(data.FileName);
                
                    string range = null;
                    bool noResponse = false;
                    long fileSize = 0;
                    try
                    {
                        // Resumes from the current file length. With 1,000 bytes on disk the
                        // request asks for bytes 1000 onward; with no file, or an empty one, it
                        // asks from 0.
                        webRequest.AddRange(tempFile.Exists && tempFile.Length > 0 ? tempFile.Length : 0);
                        
                        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                        range = webResponse.GetResponseHeader("content-range"); 
                        if (!string.IsNullOrEmpty(range))
                        {
                            string[] parts = range.Substring("bytes=".Length).Split(new char[]{'-'});
                        }
                        // A missing Content-Range header (an empty string) means the server is
                        // sending the whole file, so the partial file is deleted and the append
                        // then starts over from an empty file.
                        if (string.IsNullOrEmpty(range))
                        {
                            if (tempFile.Exists) tempFile.Delete();

                        }
                        long bytes = 0;
                        // For a range reply, ContentLength is the length of this reply's body,
                        // meaning the remaining bytes rather than the whole file. bytes, Start,
                        // SetProgress and FinishSuccess therefore all count only this pass.
                        fileSize = webResponse.ContentLength; //10M = 10649600    , 4.4M=4600000;
                        // Spaces the progress reports at about 200 per pass. A 4,600,000-byte body
                        // gives a step of 23,000, while a body under 200 bytes or a length of -1
                        // gets the floor of 1.
                        float step = Math.Max(fileSize / 200f, 1f); //Number of updates = 200   // 22000 / 200 =  110
                        // FileMode.Append creates the file if it is absent and writes after any
                        // existing bytes, which matches the range that was requested.
                        using (Stream localFile = new FileStream(data.FileName, FileMode.Append))
                        {
                            data.Progress.Start(data.FileName, data.ThreadIndex, fileSize);
                            using (Stream stream = webResponse.GetResponseStream())
                            {
                                int bytesSize;
                                bool readFailed = false;
                                long lastOffset = 0;
                                byte[] downBuffer = new byte[kBufferSize];
                                bytesSize = stream.Read(downBuffer, 0, kBufferSize);
                                while (bytesSize > 0 && !data.Progress.Cancel)
                                {
                                    localFile.Write(downBuffer, 0, bytesSize);
                                    bytes += bytesSize;
                                    tries = 0;
                                    // Sends a report once more than step bytes have passed since
                                    // the last one, or at the exact end. With a step of 23,000 and
                                    // full 4,096-byte buffers, that is every sixth buffer.
                                    if ((bytes - step) > lastOffset || bytes == fileSize)
                                    {
                                        data.Progress.SetProgress(data.ThreadIndex, data.ItemIndex, bytes);
                                        lastOffset = bytes;
                                    }
                                    try
                                    {
                                        bytesSize = stream.Read(downBuffer, 0, kBufferSize);
                                    }
                                    catch
                                    {
                                        // Unlike DoDownload, a read error here is not reported.
                                        // The pass just ends, and success is decided by comparing
                                        // the byte count.
                                        bytesSize = 0;
                                        readFailed = true;
                                    }

                                }
                                localFile.Close();
                                stream.Close();
                                // As in DoDownload, an unknown length is replaced by the byte
                                // count only when no read failed.
                                if (fileSize < 0 && !readFailed) fileSize = bytes;
                            }
                            webResponse.Close();
                            // A short or cancelled pass leaves success false without throwing. The
                            // loop then runs again and resumes from the new file length, unless
                            // Cancel is set.
                            success = data.Progress.Cancel == false && bytes == fileSize;
                        }
                    }
                    catch (Exception exc)
                    {
                        // noResponse marks a failure with no server reply, such as a timeout or a
                        // lost connection. The finally block uses it to keep the partial file for
                        // the next pass.
                        noResponse = exc is WebException && ((WebException)exc).Response == null;
                        tries++;
                        overAllTries++;
                        downloaded = false;
                        data.Progress.Success = false;
                        // Each failed pass calls FinishError. With DLProgressDummy, Error
                        // therefore still holds the last failure even after a later pass succeeds.
                        data.Progress.FinishError(exc.ToString(), data.ThreadIndex, data.ItemIndex);
                    }
                    finally
                    {
                        try
                        {
                            // When the server answered with an error, range is still null and the
                            // partial file is deleted, so the next pass starts over. A network
                            // failure with no answer keeps it for the next pass to resume.
                            if (range == null && !noResponse && tempFile.Exists) tempFile.Delete();
                        }
                        catch { }
                    }
                    if (success)
                    {
                        downloaded = true;
                        data.Progress.Success = true;
                        // The size passed here is in whole megabytes, using integer division.
                        data.Progress.FinishSuccess(fileSize / 1024 / 1024, data.ThreadIndex, data.ItemIndex);
                    }
                }
                catch (Exception exc)
                {
                    // Reached by failures outside the response handling, for example when FileInfo
                    // rejects the path.
                    tries++;
                    overAllTries++;
                    downloaded = false;
                    data.Progress.Success = false;
                    data.Progress.FinishError(exc.ToString(), data.ThreadIndex, data.ItemIndex);
                }

            }
        }

        /// <summary>
        /// Returns Progress.Success. When inUseAsync is set and inWait is not, it returns true at
        /// once while the thread keeps running. outError stays "UNKNOWN" unless an asynchronous
        /// wait finds Progress.Error set.
        /// </summary>
        public static bool DownloadFile(int inThreadIndex, int inItemIndex, string inURL, string inFileName, bool inUseAsync, bool inWait, bool inWithContinue, IDLProgress inProgress, out string outError)
        {
            outError = "UNKNOWN";

            // A null inProgress becomes a DLProgressDummy, so the workers never need to test
            // Progress for null and the outcome is still recorded.
            DLDetails data = new DLDetails() { URL = inURL, FileName = inFileName, Progress = inProgress != null ? inProgress : new DLProgressDummy(), ThreadIndex = inThreadIndex, ItemIndex = inItemIndex };
           
            if (inUseAsync)
            {
                // IsBackground lets the process exit without waiting for an unfinished download.
                Thread dlThread = new Thread(inWithContinue ? new ParameterizedThreadStart(DoDownloadWithContinue) : new ParameterizedThreadStart(DoDownload)) { IsBackground = true };
                dlThread.Start(data);
                if (inWait)
                {
                    dlThread.Join();
                    // With DLProgressDummy, an Error from an earlier failed pass is kept, so
                    // outError can be set even when the returned Success is true after a retry.
                    if (string.IsNullOrEmpty(data.Progress.Error) == false)
                        outError = data.Progress.Error;
                }
                else
                    return true;
            }
            else
            {
                if (inWithContinue)
                {
                    DoDownloadWithContinue(data);
                }
                else
                {
                    DoDownload(data);
                }
            }
            return data.Progress.Success;
        }


    }

    /// <summary>
    /// Progress sink that ignores all reports but records Success and Error, so DownloadFile can
    /// read the outcome. Its Cancel is always false.
    /// </summary>
    public class DLProgressDummy : IDLProgress
    {
        public void Message(string inMax)
        {
        }
        public void Log(string inMessage)
        {
        }
        public void Start(string inName, int inThreadIndex, long inMax)
        {
        }
        public void SetProgress(int inThreadIndex, int inItemIndex, long inCurr)
        {
        }
        /// <summary>
        /// Virtual so a subclass can react to completion; the base version only sets Success and
        /// leaves Error as it was.
        /// </summary>
        public virtual void FinishSuccess(double inSizeMB, int inThreadIndex, int inItemIndex)
        {
            this.Success = true;
        }
        public void FinishError(string inError, int inThreadIndex, int inItemIndex)
        {
            this.Success = false;
            this.Error = inError;
        }
        public bool Cancel { get { return false; } }
        public bool mSuccess = false;
        public bool Success
        {
            get
            {
                return mSuccess;
            }

            set
            {
                mSuccess = value;
            }
        }
        public string mError;
        public string Error
        {
            get
            {
                return mError;
            }

            set
            {
                mError = value;
            }
        }


        public virtual void UpgradStarted()
        {

        }
        public virtual void UpgradReady()
        {

        }
        public virtual void UpgradeFailed(string inReason)
        {

        }


        /// <summary>
        /// Does not reset Success or Error, so an instance reused for another download keeps the
        /// earlier values until the next Finish call.
        /// </summary>
        public void Initialize(int inThreadIndex, int inItemIndex)
        {
        }
    }
}
