using FileHelper;
using System.Net;
using System.Threading;

// In the client library's namespace, so every caller of ClientContext sees the extension.
namespace Microsoft.SharePoint.Client
{
    public static class ClientContextExtension
    {
        /// <summary>
        /// Runs the query. While the server throttles it (HTTP 429 or 503) it waits delay
        /// milliseconds, doubles the wait and tries again, up to retryCount retries, then throws
        /// MaximumRetryAttemptedException. Any other error reaches the caller unchanged.
        /// </summary>
        public static void ExecuteQueryWithIncrementalRetry(this ClientContext clientContext, int retryCount, int delay)
        {
            for (int retryAttempts = 0; ; retryAttempts++)
            {
                try
                {
                    clientContext.ExecuteQuery();
                    return;
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response && ((int)response.StatusCode == 429 || (int)response.StatusCode == 503))
                {
                    if (retryAttempts == retryCount)
                        throw new MaximumRetryAttemptedException("Maximum retry attempts " + retryCount + " have been made.", ex);
                    Thread.Sleep(delay);
                    delay *= 2;
                }
            }
        }
    }
}
