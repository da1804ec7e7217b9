// Stand-in for SharePoint's client library (CSOM), which no registry reachable here serves. It has only
// the members this program calls, and serves the site https://host/sites/Name from the folder
// <SHAREPOINT_STUB_ROOT>/sites/Name on this machine. Sign-in is not rebuilt and nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : IDisposable
    {
        private readonly List<Action> query = new List<Action>();
        private bool disposed;

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
            Web = new Web(this, Uri.UnescapeDataString(new Uri(webFullUrl).AbsolutePath).TrimEnd('/'));
        }

        public string Url { get; }

        public ICredentials Credentials { get; set; }

        public Web Web { get; }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>
        /// The data of the loaded objects is read from the folder when the query runs.
        /// The retrievals are not needed here: every property is read.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            AddQuery(clientObject.Retrieve);
        }

        internal void AddQuery(Action retrieve)
        {
            query.Add(retrieve);
        }

        public void ExecuteQuery()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(ClientContext));
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor((HttpWebRequest)WebRequest.Create(Url))));
            Action[] retrievals = query.ToArray();
            query.Clear();
            if (!Directory.Exists(Web.LocalPath))
                throw new WebException("The remote server returned an error: (404) Not Found: " + Url);
            foreach (Action retrieve in retrievals)
                retrieve();
        }

        internal string LocalPath(string serverRelativeUrl)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("SHAREPOINT_STUB_ROOT") ?? string.Empty, serverRelativeUrl.TrimStart('/'));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>
    /// An object of the site, known by its server-relative URL.
    /// </summary>
    public abstract class ClientObject
    {
        internal ClientObject(ClientContext context, string serverRelativeUrl)
        {
            Context = context;
            Url = serverRelativeUrl;
        }

        internal ClientContext Context { get; }

        internal string Url { get; }

        internal string LocalPath => Context.LocalPath(Url);

        internal string LastSegment => Url.Substring(Url.LastIndexOf('/') + 1);

        internal virtual void Retrieve()
        {
        }
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor webRequestExecutor)
        {
            WebRequestExecutor = webRequestExecutor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        internal WebRequestExecutor(HttpWebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        public HttpWebRequest WebRequest { get; }
    }

    /// <summary>
    /// Accepts what it is given: there is no sign-in service to ask.
    /// </summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly NetworkCredential credential;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            credential = new NetworkCredential(username, password);
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return credential;
        }
    }
}
