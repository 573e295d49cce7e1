/*
 * Picks a free loopback port, listens on it with HttpListener and answers requests on a background
 * thread until disposed. Tests fill Files keyed by path without the leading slash and check
 * Requests directly or through WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LanderApplication.Tests
{
    // An update server on 127.0.0.1 for the tests: serves Files, answers "Range: bytes=N-" with 206, logs each request.
    class TestServer : IDisposable
    {
        public string Url;
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public List<string> Requests = new List<string>();
        private HttpListener m_listener = new HttpListener();

        public TestServer()
        {
            // Port 0 lets the system pick a free port, which is released before HttpListener binds
            // it.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext throws once the listener is closed, which ends the loop through
                    // the catch.
                    HttpListenerContext context = m_listener.GetContext();
                    string range = context.Request.Headers["Range"];
                    lock (Requests)
                    {
                        // Logged as raw URL plus range header, e.g. "/data/cut.bin bytes=20000-",
                        // the form the tests match.
                        Requests.Add(context.Request.RawUrl + (range == null ? "" : " " + range));
                    }
                    byte[] data;
                    // Only open-ended ranges are handled: "bytes=20000-" loses its first six
                    // characters and the dash, giving 20000.
                    int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                    // Files is read without a lock, so tests fill it before any request arrives.
                    context.Response.StatusCode = !Files.TryGetValue(context.Request.Url.AbsolutePath.Substring(1), out data) ? 404 : from > 0 ? 206 : 200;
                    if (data != null)
                    {
                        context.Response.OutputStream.Write(data, from, data.Length - from);
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries up to 100 times, 100 ms apart, about ten seconds in all, and returns null if
        /// nothing matches.
        /// </summary>
        public string WaitFor(string start)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (Requests)
                {
                    string found = Requests.FirstOrDefault(r => r.StartsWith(start));
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public static string NewFolder()
        {
            // The trailing "/" lets tests append file names directly.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
