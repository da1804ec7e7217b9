/*
 * Talks to SharePoint Online for the metadata export using credentials from app settings.
 * GetClientContext signs in and returns a context plus the web and document library it loaded.
 * Later calls such as GeneratePublicURL reuse that context. GetSPSiteUrlWithDocumentLibrary maps a
 * public or private choice to the configured site URL and library name, and ReadAccessSpecifier
 * gets that choice from the console. The other helpers build link strings and find a folder by
 * name in an already loaded collection.
 */
using Microsoft.SharePoint.Client;
using ReadSPDocumentLibFileMetadata.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security;


namespace ReadSPDocumentLibFileMetadata
{
    public class SharePointClientContext
    {
        /// <summary>
        /// Both credentials are read when an instance is constructed; a missing key makes the
        /// constructor throw.
        /// </summary>
        private readonly string loginUserName = ConfigurationManager.AppSettings["UserName"].ToString();
        private readonly string password = ConfigurationManager.AppSettings["Password"].ToString();

        /// <summary>
        /// On success the web and list come back through out parameters next to the context. On any
        /// failure the stack trace is logged, a settings hint is printed, and the exception is
        /// rethrown.
        /// </summary>
        public ClientContext GetClientContext(out Web outWeb, out Microsoft.SharePoint.Client.List outList,string siteurl, string documentLibraryName)
        {
            Console.WriteLine("Connecting to Sharepoint...Please wait....");
            CustomLogging.LogMessage(TracingLevel.INFO,"Connecting to Sharepoint...Please wait....");
            try
            {
                // Not disposed here: the caller keeps the context for its later queries.
                ClientContext clientContext = new ClientContext(siteurl);
                {
                    // The password is copied character by character because
                    // SharePointOnlineCredentials accepts only a SecureString.
                    SecureString securedPassword = new SecureString();
                    foreach (char pass in password)
                        securedPassword.AppendChar(pass);

                    clientContext.Credentials = new SharePointOnlineCredentials(loginUserName, securedPassword);

                    // The handler runs for every request this context sends, stamping each one
                    // with a fixed user-agent string.
                    clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(delegate (object sender, WebRequestEventArgs e)
                    {
                        e.WebRequestExecutor.WebRequest.UserAgent = "NONISV|PrineLio|SFSPIntegration/1.0";
                    });

                    clientContext.ExecuteQueryWithIncrementalRetry(3, 3);

                    Web web = clientContext.Web;
                    // Load only queues the request; web and list values are fetched by the next
                    // ExecuteQuery call.
                    clientContext.Load(web);

                    // GetByTitle does not check that the library exists; a wrong name fails during
                    // the following query and ends in the rethrow below.
                    Microsoft.SharePoint.Client.List list = web.Lists.GetByTitle(documentLibraryName);
                    clientContext.Load(list.RootFolder);
                    clientContext.ExecuteQueryWithIncrementalRetry(3, 3);

                    outWeb = web;
                    outList = list;
                    return clientContext;
                }
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR,ex.StackTrace);
                Console.WriteLine("Error Message: " + ex.Message);
                Console.WriteLine("Please put valid Site Setting in App.config file...\n");
                throw;
            }
        }

        /// <summary>
        /// Returns true with both outs set only when the site URL and library settings for the
        /// chosen side are non-empty. The specifier is compared exactly against the uppercase enum
        /// names, so "public" or any other value returns false with empty outs.
        /// </summary>
        public bool GetSPSiteUrlWithDocumentLibrary(string accessSpecifier, out string SPSiteUrl, out string SPDocumentLibrary)
        {
            // An enum's ToString yields the member name, so this is "PUBLIC".
            string strPublic = accessSpecifierValue.Public.ToString().ToUpper();
            string strPrivate = accessSpecifierValue.Private.ToString().ToUpper();
            SPSiteUrl = string.Empty;
            SPDocumentLibrary = string.Empty;

            bool flag = false;
            try
            {
                if (accessSpecifier == strPublic)
                {
                    // An empty setting prints a message and returns false. A missing key makes
                    // ToString throw, which the catch below logs before false is returned.
                    if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["PublicsiteUrl"].ToString()))
                    {
                        Console.WriteLine("\n SP Site URL is not specified in current settings.");
                        Console.WriteLine(" Please put valid Site URL in App.config file and rerun the application.");
                        return false;
                    }
                    // The URL is stored before the library is checked, so a false return caused by
                    // a missing library name still leaves SPSiteUrl filled.
                    SPSiteUrl += ConfigurationManager.AppSettings["PublicsiteUrl"];
                    if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["SPPublicDocumentLibrary"].ToString()))
                    {
                        Console.WriteLine("\n SP Document Library name is not specified in current settings.");
                        Console.WriteLine(" Please put SP Document Library name in App.config file. and rerun the application");
                        return false;
                    }
                    flag = true;
                    SPDocumentLibrary = ConfigurationManager.AppSettings["SPPublicDocumentLibrary"];
                }
                else if (accessSpecifier == strPrivate)
                {
                    if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["PrivatesiteUrl"].ToString()))
                    {
                        Console.WriteLine("\n SP Site URL is not specified in current settings.");
                        Console.WriteLine(" Please put valid Site URL in App.config file and rerun the application");
                        return false;
                    }
                    flag = true;
                    SPSiteUrl += ConfigurationManager.AppSettings["PrivatesiteUrl"];
                    if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["SPPrivateDocumentLibrary"].ToString()))
                    {
                        flag = false;
                        Console.WriteLine("\n SP Document Library name is not specified in current settings.");
                        Console.WriteLine(" Please put SP Document Library name in App.config file and rerun the application");
                        return false;
                    }
                    flag = true;
                    SPDocumentLibrary = ConfigurationManager.AppSettings["SPPrivateDocumentLibrary"];
                }
            }
            catch (Exception ex)
            {
                flag = false;
                // The message is logged at INFO level and the stack trace at ERROR level.
                CustomLogging.LogMessage(TracingLevel.INFO, ex.Message);
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.StackTrace);
            }
            
            return flag;
        }

        /// <summary>
        ///  reads the uploaded file specifier from console
        /// </summary>
        /// <returns></returns>
        public  string ReadAccessSpecifier()
        {
            // Prompts until the trimmed input equals "public" or "private" in any casing, and
            // returns it with the user's casing kept, e.g. " Public " gives "Public".
            string SPAccessSpecifier = string.Empty;
            try
            {
                Console.Write("\n Please enter file Specifier Public or Private: ");
                SPAccessSpecifier = Console.ReadLine().Trim();
                while (string.IsNullOrEmpty(SPAccessSpecifier.Trim()))
                {
                    Console.Write("\n Please enter file Specifier Public or Private: ");
                    SPAccessSpecifier = Console.ReadLine().Trim();
                }
                // The inner loops never let the text become empty, so this loop ends only through
                // the return inside it.
                while (!string.IsNullOrEmpty(SPAccessSpecifier.Trim()))
                {
                    if (SPAccessSpecifier.ToLower().Trim() == "public" || SPAccessSpecifier.ToLower().Trim() == "private")
                    {
                        return SPAccessSpecifier;
                    }
                    else
                    {
                        Console.Write("\n Please enter file Specifier Public or Private: ");
                        SPAccessSpecifier = Console.ReadLine().Trim();
                        while (string.IsNullOrEmpty(SPAccessSpecifier.Trim()))
                        {
                            Console.Write("\n Please enter file Specifier Public or Private: ");
                            SPAccessSpecifier = Console.ReadLine().Trim();
                        }
                    }
                }
                return SPAccessSpecifier;
            }
            catch (Exception ex)
            {
                // Console.ReadLine returns null at end of input. Trim then throws, and the
                // method returns an empty string.
                CustomLogging.LogMessage(TracingLevel.INFO, ex.Message);
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.StackTrace);
                return "";
            }
        }


        /// <summary>
        /// generating full public URL
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="publicLink"></param>
        /// <param name="SPSiteUrl"></param>
        /// <param name="uploadedPublicFileUrlForDownload"></param>
        /// <param name="publicDownloadURL"></param>
        /// <returns></returns>
        public string GeneratePublicDownloadURL(ClientContext clientContext, string publicLink,string SPSiteUrl, 
                                        string uploadedPublicFileUrlForDownload, out string publicDownloadURL)
        {
            string fullPublicFileDownloadUrl = string.Empty;
            publicDownloadURL = string.Empty;
            try
            {
                // if document is public
                if (!string.IsNullOrEmpty(publicLink))
                {
                    publicDownloadURL = publicLink;
                    string[] lastpart = publicLink.Split('/');
                    fullPublicFileDownloadUrl+= SPSiteUrl + uploadedPublicFileUrlForDownload;
                    // A link with fewer than seven segments throws here; the catch logs it, and
                    // the returned string keeps the site and upload prefix already appended.
                    fullPublicFileDownloadUrl += lastpart[6];
                }
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.StackTrace);
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.Message);
            }

            return fullPublicFileDownloadUrl;
        }

        /// <summary>
        /// generate public view URL
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="filePath"></param>
        /// <param name="SPSiteUrl"></param>
        /// <param name="publicViewURL"></param>
        /// <returns></returns>
        public string GeneratePublicURL(ClientContext clientContext, string filePath, string SPSiteUrl, out string publicViewURL)
        {
            string publicURL = string.Empty;
            publicViewURL = string.Empty;

            try
            {
                // The link request is only queued; its Value is filled in by the round trip that
                // follows.
                ClientResult<string> publicOrgLink = Web.CreateAnonymousLink(clientContext, filePath, false);
                clientContext.ExecuteQueryWithIncrementalRetry(3, 3);

                // A null Value makes ToString throw. Every failure is logged and the method
                // returns an empty string.
                if (!string.IsNullOrEmpty(publicOrgLink.Value.ToString()))
                {
                    publicURL = publicOrgLink.Value;
                }
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.StackTrace);
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.Message);
            }
            return publicURL;
        }
        /// <summary>
        /// Matches Name exactly and case-sensitively. If several folders share the name, the most
        /// recently modified one is returned. The return value always equals isfound.
        /// </summary>
        public bool verifyFolderonSP(string foldername, FolderCollection folderCollection, out bool isfound,out Folder checkFolder)
        {
            isfound = true;
            checkFolder = null;
            try
            {
                // Enumerating a CSOM collection that no earlier query loaded throws; the catch
                // then reports the folder as not found.
                checkFolder = (from f in folderCollection where f.Name == foldername orderby f.TimeLastModified descending select f).FirstOrDefault();
                if (checkFolder == null)
                {
                    isfound = false;
                    CustomLogging.LogMessage(TracingLevel.INFO,foldername + " not found");
                }
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR,ex.Message);
                isfound = false;
                return isfound;
            }
            return isfound;
        }
    }
}
