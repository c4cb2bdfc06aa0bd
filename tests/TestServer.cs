/*
 * An HttpListener on a free loopback port answers requests one at a time on a background thread.
 * Handle reads the public switches on each request and records Requests and LastRange for the
 * tests to check.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Serves Data at /file on 127.0.0.1, honouring "Range: bytes=N-" unless IgnoreRange is set;
    /// with DropFirstAt set, the first response is cut off after that many bytes; with Chunked
    /// set, no length is sent.
    /// </summary>
    class TestServer : IDisposable
    {
        public readonly byte[] Data;
        public readonly string Url;
        public bool IgnoreRange;
        public bool Chunked;
        public int DropFirstAt = -1;
        public int Requests;
        public string LastRange;
        readonly HttpListener mListener = new HttpListener();

        public TestServer(int inSize)
        {
            Data = new byte[inSize];
            // Seeded with the size, so a given size gives the same content on every run.
            new Random(inSize).NextBytes(Data);
            // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
            // take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            // Dispose's Close makes GetContext throw and IsListening false, which ends the loop;
            // the catch also keeps one failed response from stopping the server.
            while (mListener.IsListening)
            {
                try
                {
                    Handle(mListener.GetContext());
                }
                catch
                {
                }
            }
        }

        void Handle(HttpListenerContext inContext)
        {
            int request = Interlocked.Increment(ref Requests);
            HttpListenerResponse response = inContext.Response;
            if (inContext.Request.Url.AbsolutePath != "/file")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            int start = 0;
            LastRange = inContext.Request.Headers["Range"];
            if (LastRange != null && !IgnoreRange)
            {
                // For bytes=30000-, removing bytes= and the trailing dash gives 30000, so
                // Content-Range reads bytes 30000-99999/100000 for 100000 bytes of data.
                start = int.Parse(LastRange.Substring("bytes=".Length).TrimEnd('-'));
                response.StatusCode = 206;
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, Data.Length - 1, Data.Length));
            }
            if (Chunked)
                response.SendChunked = true;
            else
                response.ContentLength64 = Data.Length - start;
            // Only the first request is cut short: the declared length stays full, DropFirstAt
            // bytes are sent, then Abort ends the connection and the client receives a short body.
            if (request == 1 && DropFirstAt >= 0)
            {
                response.OutputStream.Write(Data, start, DropFirstAt);
                response.OutputStream.Flush();
                response.Abort();
                return;
            }
            response.OutputStream.Write(Data, start, Data.Length - start);
            response.Close();
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
