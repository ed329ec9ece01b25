/*
 * Answers requests one at a time on a single background thread until it is disposed. The
 * constructor registers the URL prefix and starts listening before the thread runs. Serve blocks
 * in GetContext and reads the whole request body. It then echoes that body for POST, or replies
 * with the current Body otherwise. Dispose closes the listener, so the blocked GetContext throws
 * and the loop ends.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FirmwareCenter.Tests
{
    /// <summary>
    /// A local HTTP server for the tests: GET answers with the body set, POST answers with the
    /// bytes it received. update-server.example must point at 127.0.0.1 (README, .ci/run).
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Read at each request, so a change applies to the next one. Left unset, it answers GET
        /// with an empty reply.
        /// </summary>
        public string Body = "";
        public string Url { get; }

        public WebServer(string url)
        {
            Url = url;
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Throws once Dispose has closed the listener, and returning then ends the
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = new MemoryStream();
                // The body is read in full even for GET, so a POST reply can echo it byte for
                // byte.
                context.Request.InputStream.CopyTo(request);
                var reply = context.Request.HttpMethod == "POST" ? request.ToArray() : Encoding.UTF8.GetBytes(Body);
                // The length is set before writing, so the reply carries an exact Content-Length.
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
