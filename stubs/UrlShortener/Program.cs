// Stand-in for the URL shortener's api-create.php, which can't be reached from this machine: an HTTP
// service here that answers GET /api-create.php?url=X with a short link made for X, the same link
// again for the same X. Start it with "mono UrlShortener.exe PORT" and point the program at it with
// http_proxy=http://localhost:PORT.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace UrlShortener
{
    public static class Program
    {
        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("URL shortener stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on every address of this machine at port and answers on a background thread until
        /// the listener is stopped.
        /// </summary>
        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            // Requests sent through this service as a proxy are answered only with the "+" prefix.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Dictionary<string, string> links = new Dictionary<string, string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        Answer(listener.GetContext(), links);
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, Dictionary<string, string> links)
        {
            string url = context.Request.QueryString["url"];
            string link = string.Empty;
            if (context.Request.Url.AbsolutePath != "/api-create.php" || string.IsNullOrEmpty(url))
                context.Response.StatusCode = 400;
            else if (!links.TryGetValue(url, out link))
                links[url] = link = "http://" + context.Request.Url.Host + "/" + (links.Count + 1).ToString("x6");
            byte[] body = Encoding.UTF8.GetBytes(link);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
