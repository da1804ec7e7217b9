/*
 * These tests check the program's rules one class at a time, inside the test process: CSV format
 * and failure, the CSV folder chosen by specifier, the settings lookup, the folder lookup, the
 * export's handling of per-file failures, and the throttling retry. StatusServer is a local HTTP
 * listener that answers with a scripted list of statuses. A ClientContext made by it sends one
 * request there on every query, so those statuses stand as SharePoint's answers. Set as the
 * default proxy, it also takes the place of the URL shortener.
 */
using FileHelper;
using Microsoft.SharePoint.Client;
using ReadSPDocumentLibFileMetadata.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace ReadSPDocumentLibFileMetadata.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        private const string PublicSite = "https://example.sharepoint.com/sites/Public";

        public RuleTests()
        {
            TestSite.Ensure();
        }

        [Fact]
        public void Csv_header_comes_from_the_model_and_fields_are_quoted_with_inner_quotes_doubled()
        {
            csvFileHelper helper = new csvFileHelper();
            // The columns come from MetadataFileSpecifier, in the order the expected header line
            // shows.
            DataTable table = helper.GetColumnHeader(new MetadataFileSpecifier());
            DataRow row = table.NewRow();
            // The value holds both a comma and quotes. The expected cell "a,""b""" shows that the
            // field is quoted and its inner quotes are doubled. The empty cells are written as "".
            row["Title"] = "a,\"b\"";
            table.Rows.Add(row);
            string csv = Path.Combine(TestSite.Root, "format.csv");

            helper.DataTableToCsv(table, csv);

            Assert.Equal(new[]
            {
                "\"Title\",\"FileGUID__c\",\"Description\",\"GNT__Classification__c\",\"PrivateViewURL__c\",\"PublicViewURL__c\",\"PrivateDownloadURL__c\",\"PublicDownloadURL__c\",\"LinkedEntity\",\"Contenturl\",\"SHAREPOINTVIEWURL__C\"",
                "\"a,\"\"b\"\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"",
            }, System.IO.File.ReadAllLines(csv));
        }

        [Fact]
        public void Csv_write_that_fails_is_reported_and_not_taken_for_written()
        {
            csvFileHelper helper = new csvFileHelper();
            // A directory already sits at taken.csv, so creating the CSV file there fails.
            Directory.CreateDirectory(Path.Combine(TestSite.Root, "taken.csv"));
            bool written = true;

            string output = TestSite.WithConsole("", () => helper.writeMetadatainCSV(helper.GetColumnHeader(new MetadataFileSpecifier()), TestSite.Root + "/", "taken", out written));

            Assert.False(written);
            Assert.Contains("Error in file creation", output);
            Assert.DoesNotContain("File created success", output);
        }

        [Fact]
        public void Export_leaves_out_only_the_file_that_fails_and_sends_each_download_address_whole()
        {
            // Sub1 holds Q&A.txt, a.txt and data.txt, read in that order; the shortener fails all but the first.
            TestSite.ClearCsv("Public");
            // TestSite points the default proxy at the shortener for every test. It is restored in
            // finally so that later tests do not send their links to this short-lived server.
            IWebProxy shortener = WebRequest.DefaultWebProxy;
            string output;
            // The first request gets 200 and every later one 500. So only Q&A.txt, the first file
            // read, gets a link, and a.txt and data.txt fail.
            using (StatusServer server = new StatusServer(200, 500))
            {
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                try
                {
                    // No file name is given after Sub1, so the files of Sub1 are exported in turn.
                    output = TestSite.WithConsole("Public\nReports\nSub1\n\n", () => new SharePointHelper().readCustomMenu());
                }
                finally
                {
                    WebRequest.DefaultWebProxy = shortener;
                }
                // QueryString decodes the url parameter. This full address with "&A.txt" can only
                // arrive if the program escaped it. Sent unescaped, it would be cut at "Q".
                Assert.Contains(PublicSite + "/_layouts/15/download.aspx?SourceUrl=/sites/Public/Documents/Reports/Sub1/Q&A.txt", server.Urls);
            }

            Assert.Contains("Error in reading file: a.txt", output);
            string[] lines = TestSite.CsvLines(TestSite.AppBase, "Public");
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("\"Q&A.txt\"", lines[1]);
        }

        [Fact]
        public void Csv_folder_is_the_public_one_only_for_public_in_any_case()
        {
            csvFileHelper helper = new csvFileHelper();
            // Any casing of public picks the Public folder, and any other specifier picks Private.
            // GetCSVFileName also creates the folder, as the next assert shows.
            Assert.Equal(TestSite.AppBase + "/Output Files/Public/", helper.GetCSVFileName("PubLic"));
            Assert.Equal(TestSite.AppBase + "/Output Files/Private/", helper.GetCSVFileName("Shared"));
            Assert.True(Directory.Exists(TestSite.AppBase + "/Output Files/Private/"));
        }

        [Fact]
        public void Settings_check_takes_the_site_and_library_of_the_specifier()
        {
            SharePointClientContext settings = new SharePointClientContext();
            // The specifier is matched regardless of case.
            Assert.True(settings.GetSPSiteUrlWithDocumentLibrary("PRIVATE", out string siteUrl, out string library));
            Assert.Equal("https://example.sharepoint.com/sites/Private", siteUrl);
            Assert.Equal("Documents", library);
            Assert.True(settings.GetSPSiteUrlWithDocumentLibrary("PUBLIC", out siteUrl, out library));
            Assert.Equal(PublicSite, siteUrl);
        }

        [Fact]
        public void Folder_lookup_matches_the_exact_name_in_a_loaded_collection()
        {
            SharePointClientContext sharePoint = new SharePointClientContext();
            ClientContext clientContext = new ClientContext(PublicSite);
            List library = clientContext.Web.Lists.GetByTitle("Documents");
            // This call gives false because the folder collection has not been loaded by a query
            // yet.
            Assert.False(sharePoint.verifyFolderonSP("Reports", library.RootFolder.Folders, out bool found, out Folder folder));
            clientContext.Load(library.RootFolder.Folders);
            clientContext.ExecuteQuery();

            Assert.True(sharePoint.verifyFolderonSP("Reports", library.RootFolder.Folders, out found, out folder));
            Assert.Equal("/sites/Public/Documents/Reports", folder.ServerRelativeUrl);
            // The match is exact and case-sensitive. "reports" finds nothing, and the folder comes
            // back null.
            Assert.False(sharePoint.verifyFolderonSP("reports", library.RootFolder.Folders, out found, out folder));
            Assert.Null(folder);
        }

        [Fact]
        public void Retry_gives_up_after_retryCount_retries_and_lets_other_errors_through()
        {
            using (StatusServer server = new StatusServer(429))
            using (ClientContext context = server.Context())
            {
                // The server always answers 429, and retryCount is 2. Attempts 0 and 1 wait 1 ms
                // and 2 ms. Attempt 2 equals retryCount, so the method throws, after 3 requests in
                // all, with the last WebException inside.
                MaximumRetryAttemptedException ex = Assert.Throws<MaximumRetryAttemptedException>(() => context.ExecuteQueryWithIncrementalRetry(2, 1));
                Assert.Equal(3, server.Requests);
                Assert.IsType<WebException>(ex.InnerException);
            }
            using (StatusServer server = new StatusServer(404))
            using (ClientContext context = server.Context())
            {
                // 404 fails the exception filter, so the first WebException passes straight
                // through and no retry is made.
                WebException ex = Assert.Throws<WebException>(() => context.ExecuteQueryWithIncrementalRetry(2, 1));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
                Assert.Equal(1, server.Requests);
            }
        }
    }

    /// <summary>
    /// Answers each request with the next of the given HTTP statuses, the last one again once they
    /// run out. Every query of its Context first sends it a request, so its statuses are SharePoint's.
    /// </summary>
    sealed class StatusServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The listener's port is picked once per server.
        /// </summary>
        private readonly int port = TestSite.FreePort();

        public StatusServer(params int[] statuses)
        {
            // The "+" prefix answers requests sent through it as a proxy too.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext request = listener.GetContext();
                        // Each request's url parameter is recorded. Requests that carry none, such
                        // as the ones from Context(), add null.
                        Urls.Add(request.Request.QueryString["url"]);
                        // Math.Min holds the index on the last status once the list runs out. For
                        // (200, 500), the requests get 200, 500, 500 and so on.
                        request.Response.StatusCode = statuses[Math.Min(Requests++, statuses.Length - 1)];
                        request.Response.Close();
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public int Requests { get; private set; }

        public string Url => "http://localhost:" + port + "/";

        /// <summary>
        /// The url parameter of each request, as the shortener reads it.
        /// </summary>
        public List<string> Urls { get; } = new List<string>();

        /// <summary>
        /// The handler sends a GET straight to this server. Proxy is null so the request skips the
        /// default proxy. For a 4xx or 5xx status, GetResponse throws a WebException that carries
        /// the response, and it leaves ExecuteQuery before the local folder is read. The retry
        /// extension filters on exactly this exception.
        /// </summary>
        public ClientContext Context()
        {
            ClientContext context = new ClientContext("https://example.sharepoint.com/sites/Public");
            context.ExecutingWebRequest += (sender, e) =>
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Proxy = null;
                request.GetResponse().Close();
            };
            return context;
        }

        public void Dispose()
        {
            // Stop makes the pending GetContext throw while IsListening is false, so the server
            // thread ends quietly.
            listener.Stop();
        }
    }
}
