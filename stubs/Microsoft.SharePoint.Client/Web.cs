// Stand-in for SharePoint's client library (CSOM): the site's objects, read from the folders on this
// machine. A document library is the site's subfolder named by its title; a file's column values
// are the lines "Name=Value" of the file "<file name>.fields" beside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Web's Lists.GetByTitle never checks that a library exists. With a title that has no folder,
    /// the failure comes only when its folders or files are loaded, and it is a
    /// DirectoryNotFoundException raised by the file system. The real client library reports a
    /// missing list as a server error when the query runs.
    /// </summary>
    public class Web : ClientObject
    {
        internal Web(ClientContext context, string serverRelativeUrl) : base(context, serverRelativeUrl)
        {
            Lists = new ListCollection(this);
        }

        public ListCollection Lists { get; }

        /// <summary>
        /// A view link of the form https://host/:u:/s/Site/TOKEN, the token made from the file's id.
        /// The program asks only for view links, so an edit link is the same here.
        /// </summary>
        public static ClientResult<string> CreateAnonymousLink(ClientContext context, string url, bool isEditLink)
        {
            Uri uri = new Uri(url);
            File file = new File(context, Uri.UnescapeDataString(uri.AbsolutePath));
            ClientResult<string> result = new ClientResult<string>();
            context.AddQuery(() =>
            {
                file.Retrieve();
                string token = Convert.ToBase64String(file.UniqueId.ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                result.Value = uri.GetLeftPart(UriPartial.Authority) + "/:u:/s/" + context.Web.LastSegment + "/" + token;
            });
            return result;
        }
    }

    public class ListCollection
    {
        private readonly Web web;

        internal ListCollection(Web web)
        {
            this.web = web;
        }

        public List GetByTitle(string title)
        {
            return new List(new Folder(web.Context, web.Url + "/" + title));
        }
    }

    public class List
    {
        internal List(Folder rootFolder)
        {
            RootFolder = rootFolder;
        }

        public Folder RootFolder { get; }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientContext context, string serverRelativeUrl) : base(context, serverRelativeUrl)
        {
            Folders = new FolderCollection(this);
            Files = new FileCollection(this);
        }

        public string Name => LastSegment;

        public string ServerRelativeUrl => Url;

        /// <summary>
        /// This property reads the folder's write time from disk each time it is read, and needs no
        /// Load or query first. The real client library throws for a property that has not been
        /// loaded.
        /// </summary>
        public DateTime TimeLastModified => Directory.GetLastWriteTimeUtc(LocalPath);

        public FolderCollection Folders { get; }

        public FileCollection Files { get; }

        internal override void Retrieve()
        {
            if (!Directory.Exists(LocalPath))
                throw new DirectoryNotFoundException("Folder not found: " + Url);
        }
    }

    public class File : ClientObject
    {
        internal File(ClientContext context, string serverRelativeUrl) : base(context, serverRelativeUrl)
        {
            ListItemAllFields = new ListItem(this);
        }

        public string Name => LastSegment;

        public string ServerRelativeUrl => Url;

        /// <summary>
        /// Like the folder's time, this is read from disk with no Load needed, unlike the real
        /// client library.
        /// </summary>
        public DateTime TimeLastModified => System.IO.File.GetLastWriteTimeUtc(LocalPath);

        /// <summary>
        /// Stable for the file: made from its server-relative URL.
        /// </summary>
        public Guid UniqueId
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Url)));
            }
        }

        public ListItem ListItemAllFields { get; }

        internal override void Retrieve()
        {
            if (!System.IO.File.Exists(LocalPath))
                throw new FileNotFoundException("File not found: " + Url);
        }
    }

    public class ListItem : ClientObject
    {
        private Dictionary<string, string> fields;

        internal ListItem(File file) : base(file.Context, file.Url)
        {
        }

        /// <summary>
        /// A column that the item does not have reads as null.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                if (fields == null)
                    throw new InvalidOperationException("The field " + fieldName + " has not been loaded.");
                return fields.TryGetValue(fieldName, out string value) ? value : null;
            }
        }

        internal override void Retrieve()
        {
            string fieldsFile = LocalPath + ".fields";
            fields = new Dictionary<string, string>();
            if (System.IO.File.Exists(fieldsFile))
                foreach (string line in System.IO.File.ReadAllLines(fieldsFile).Where(l => l.Contains("=")))
                    fields[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }
    }

    /// <summary>
    /// Filled when the query runs; it can't be read before.
    /// </summary>
    public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
    {
        private List<T> items;

        internal ClientObjectCollection(Folder folder) : base(folder.Context, folder.Url)
        {
        }

        public int Count => Items.Count;

        private List<T> Items => items ?? throw new InvalidOperationException("The collection " + Url + " has not been loaded.");

        internal abstract IEnumerable<T> Read();

        internal override void Retrieve()
        {
            items = Read().ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(Folder folder) : base(folder)
        {
        }

        internal override IEnumerable<Folder> Read()
        {
            return Directory.GetDirectories(LocalPath).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new Folder(Context, Url + "/" + Path.GetFileName(d)));
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        internal FileCollection(Folder folder) : base(folder)
        {
        }

        internal override IEnumerable<File> Read()
        {
            // Files ending in ".fields" hold the column values of the file beside them, so they
            // are left out of the listing. The real library has no such files.
            return Directory.GetFiles(LocalPath).Where(f => !f.EndsWith(".fields")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new File(Context, Url + "/" + Path.GetFileName(f)));
        }
    }
}
