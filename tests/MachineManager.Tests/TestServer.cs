/*
 * Gives tests a real HTTP endpoint whose reply they set through public fields. The constructor
 * reserves a free port, starts the listener and launches Serve on the thread pool; Serve answers
 * one request at a time until Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MachineManager.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests: every request gets Status and Body, sent in
    /// chunks with Delay between them; Requests counts what came in.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public int Status = 200;
        public byte[] Body = new byte[0];
        /// <summary>
        /// int.MaxValue sends the body in one write; a 10-byte body with ChunkSize 4 goes out as 4,
        /// 4 and 2 bytes.
        /// </summary>
        public int ChunkSize = int.MaxValue;
        public int Delay;
        public int Requests;

        public TestServer()
        {
            Url = FreePrefix();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public static string FreePrefix()
        {
            // Port 0 lets the operating system pick a free port, which is read back and released
            // for HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return string.Format("http://127.0.0.1:{0}/", port);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Interlocked because tests read the count from another thread.
                Interlocked.Increment(ref Requests);
                var response = context.Response;
                try
                {
                    response.StatusCode = Status;
                    response.ContentLength64 = Body.Length;
                    for (int sent = 0; sent < Body.Length; sent += ChunkSize)
                    {
                        await response.OutputStream.WriteAsync(Body, sent, Math.Min(ChunkSize, Body.Length - sent));
                        await response.OutputStream.FlushAsync();
                        await Task.Delay(Delay);
                    }
                    response.Close();
                }
                catch (Exception)
                {
                    // A failed write aborts that connection without ending the loop.
                    response.Abort();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
