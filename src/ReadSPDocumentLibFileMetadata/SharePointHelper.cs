/*
 * Reads metadata for files in a SharePoint document library through a console menu and writes one
 * CSV row per file. StartsharepointOperation works out the site URL and library from the access
 * specifier, connects, and then loops over the menu. Option 1 uses the configured folder,
 * subfolder and file names, option 2 hands off to readCustomMenu for prompted ones, and both end
 * in ReadFileMetadata. The prompt helpers and ValidateInputFile check names against collections
 * loaded through clientContext, while ReadFileMetadata loads each subfolder's files, builds view
 * and download links, and passes a DataTable to csvFileHelper. The connection, list and names live
 * in static fields that prompts overwrite, so a choice carries into later rounds, and the helpers
 * read clientContext and sharePointList directly, so a connection must exist first.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.SharePoint.Client;
using ReadSPDocumentLibFileMetadata.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;

namespace ReadSPDocumentLibFileMetadata
{
    /// <summary>
    /// Every field except csvFileHelper is static, so all instances share one connection, one list
    /// and one set of folder, subfolder and file names. A name entered at a prompt stays in effect
    /// for later menu rounds and for later instances.
    /// </summary>
    internal class SharePointHelper
    {

        #region ::members::

        /// <summary>
        /// Filled through the out parameter of GetSPSiteUrlWithDocumentLibrary. ReadFileMetadata
        /// uses it as the start of each private download address and passes it to the public link
        /// builders.
        /// </summary>
        private static string SPSiteUrl = string.Empty;

        // global container member for sharepoint context
        private static ClientContext clientContext = null;

        // global container member for sharepoint web
        private static Web web = null;
        // global container member for sharepoint list
        private static List sharePointList = null;

        // global container member for sharepoint Client context
        private static SharePointClientContext sharePointClientContext = new SharePointClientContext();

        // global container member for CSV file Helper
        private csvFileHelper csvFileHelper = new csvFileHelper();
        /// <summary>
        /// Set by writeMetadatainCSV through its out parameter. The completion lines are printed
        /// only when it comes back true.
        /// </summary>
        private static bool isfileWrite = false;

        /// <summary>
        /// Filled together with SPSiteUrl and passed to GetClientContext, which returns the
        /// matching list in sharePointList.
        /// </summary>
        private static string SPDocumentLibrary = string.Empty;

        

        /// <summary>
        /// Each key read in these initializers must exist in app settings. A missing key gives
        /// null, and calling ToString on null throws while the type is initialized, so no member of
        /// the class can be used after that. An empty value is allowed, and the name fields below
        /// treat empty as not set. This value goes between SPSiteUrl and the file's server-relative
        /// path to form the private download address.
        /// </summary>
        private static readonly string privateFileUrlForDownload = System.Configuration.ConfigurationManager.AppSettings["PrivateFileUrlForDownload"].ToString();

        /// <summary>
        /// Passed to GeneratePublicDownloadURL together with each file's public view link to build
        /// its public download link.
        /// </summary>
        private static readonly string publicFileUrlForDownload = System.Configuration.ConfigurationManager.AppSettings["PublicFileUrlForDownload"].ToString();

        private static readonly string UploadedFileUrl = System.Configuration.ConfigurationManager.AppSettings["UploadedFileUrl"].ToString();

        /// <summary>
        /// Starting value for the top-level folder to scan. Prompts in StartsharepointOperation,
        /// readCustomMenu and ReadFolderName overwrite it, and an empty value makes option 1 ask
        /// for a folder.
        /// </summary>
        private static string folderName = System.Configuration.ConfigurationManager.AppSettings["folderName"].ToString();
        /// <summary>
        /// Child folder to read inside folderName. If it is empty, option 1 fills it with the
        /// subfolder that holds FileNameinSubfolder when a file name is set; otherwise every
        /// subfolder is read.
        /// </summary>
        private static string SubFolderfolderName = System.Configuration.ConfigurationManager.AppSettings["SubFolderfolderName"].ToString();
        /// <summary>
        /// Exact file name, extension included, to pick in each subfolder; empty means all files.
        /// ReadFileName and the file prompts overwrite it.
        /// </summary>
        private static string FileNameinSubfolder = System.Configuration.ConfigurationManager.AppSettings["FileNameinSubfolder"].ToString();
        /// <summary>
        /// Compared with public and private in any letter case. It selects the site and library,
        /// and which links fill the Contenturl and SHAREPOINTVIEWURL__C columns. readCustomMenu
        /// replaces it with the user's choice.
        /// </summary>
        private static string accessSpecifier = System.Configuration.ConfigurationManager.AppSettings["AccessSpecifier"].ToString();
        private static string SPPublicSiteUrl = System.Configuration.ConfigurationManager.AppSettings["PublicsiteUrl"].ToString();
        private static string SPPrivateSiteUrl = System.Configuration.ConfigurationManager.AppSettings["PrivatesiteUrl"].ToString();
        private static string SPPublicDocumentLibrary = System.Configuration.ConfigurationManager.AppSettings["SPPublicDocumentLibrary"].ToString();
        private static string SPPrivateDocumentLibrary = System.Configuration.ConfigurationManager.AppSettings["SPPrivateDocumentLibrary"].ToString();
        private static string SPsiteURL = string.Empty;

        #endregion ::members::

        /// <summary>
        /// Connects using the current access specifier, prints the active settings, and then runs
        /// the menu until option 3 or an Escape at the first key. An exception that escapes the
        /// body is logged and rethrown to the caller. readCustomMenu and ReadFileMetadata instead
        /// log the error and return normally.
        /// </summary>
        public void StartsharepointOperation()

        {

            try

            {
                Console.WriteLine("Validating current setting...");
                if (string.IsNullOrEmpty(accessSpecifier))

                {
                    Console.WriteLine("\n File specifier is not specified in current settings");
                    // This runs only when AccessSpecifier is missing from app settings. The value
                    // read here then stays in the static field until option 2 picks another.
                    accessSpecifier = sharePointClientContext.ReadAccessSpecifier();
                    Console.WriteLine("File Specifier: " + accessSpecifier);
                }
                

                // The specifier is uppercased before the lookup, so Public, public and PUBLIC all
                // pass the same string. On success, SPSiteUrl and SPDocumentLibrary hold the site
                // and library that every later call uses.
                bool isSPSiteUrl = sharePointClientContext.GetSPSiteUrlWithDocumentLibrary(accessSpecifier.ToUpper(),out SPSiteUrl,out SPDocumentLibrary);

                if (!isSPSiteUrl)

                {
                    CustomLogging.LogMessage(TracingLevel.ERROR, "Error while generating sharepoint site Url.");
                    Console.WriteLine("Enter ESC to exit.");
                    // Any key other than Escape leads into the loop below, which keeps asking
                    // until Escape is pressed. The method returns without connecting either way.
                    var key = Console.ReadKey().Key;
                    if (key == ConsoleKey.Escape)

                    {
                        return;
                    }
                    while (key != ConsoleKey.Escape)

                    {
                        if (key == ConsoleKey.Escape)
                        {
                            return;
                        }
                        Console.WriteLine("Please enter ESC to exit.");
                        key = Console.ReadKey().Key;
                    }
                    return;
                }

                // Replaces the shared context, web and list. ReadFileMetadata, ReadFolderName and
                // ValidateInputFile read these static fields directly, so they depend on this call
                // having set them.
                clientContext = sharePointClientContext.GetClientContext(out web, out sharePointList, SPSiteUrl, SPDocumentLibrary);

                // The top-level folders must be loaded before verifyFolderonSP walks
                // sharePointList.RootFolder.Folders in option 1.
                clientContext.Load(sharePointList.RootFolder.Folders);
                // Most retry calls pass 3 and 30000. GetClientContext, GeneratePublicURL,
                // ReadFolderName and the first folder load in readCustomMenu pass 3 and 3.
                clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                Console.WriteLine("\n*****Current settings**** ");
                Console.WriteLine("Get " + accessSpecifier.ToUpper() + " files.");
                Console.WriteLine("Site URL: " + SPSiteUrl);
                Console.WriteLine("SP Document library Name: " + SPDocumentLibrary);
                Console.WriteLine("Current folder name: " + (string.IsNullOrEmpty(folderName)?"Not Specified":folderName));
                Console.WriteLine("Current subfolder name: " + (string.IsNullOrEmpty(SubFolderfolderName) ?"Not Specified": SubFolderfolderName));
                Console.WriteLine("Current file  name: " + (string.IsNullOrEmpty(FileNameinSubfolder) ?"Not Specified": FileNameinSubfolder));



                // Stays 0 for any key that does not parse as a digit. A 0 matches no case in the
                // switch, so the menu is simply drawn again.
                int selectedOption = 0;

                do
                {   
                    
                    Console.WriteLine("\n---------------------------------------------------------------------------------------------------");
                    Console.WriteLine("****Menu****");
                    Console.WriteLine(" 1.Continue with current settings \n 2.Enter your custom setting \n 3.Exit \n");
                    Console.WriteLine("NOTE: Press 9 to return main menu options \n");
                    Console.Write(" Please select your option:");
                    // Only the first key is checked for Escape. Inside the re-prompt loop, Escape
                    // and Space are accepted but parse to 0, so they redraw the menu instead of
                    // leaving.
                    var pressKey = Console.ReadKey();
                    if (pressKey.Key == ConsoleKey.Escape)

                    {
                        return;
                    }
                    // Number-pad keys are not in this set and are asked for again. KeyChar is
                    // parsed further down, so the digit-row keys map to options 1, 2, 3 and 9.
                    while (pressKey.Key != ConsoleKey.Escape && pressKey.Key != ConsoleKey.Spacebar && pressKey.Key != ConsoleKey.D1 && pressKey.Key != ConsoleKey.D2 && pressKey.Key != ConsoleKey.D3 && pressKey.Key != ConsoleKey.D9)
                    {
                        Console.Write("\nPlease select your option: ");
                        pressKey = Console.ReadKey();
                    }

                    int.TryParse(pressKey.KeyChar.ToString(), out selectedOption);


                    switch (selectedOption)
                    {
                        case 1:
                            // Option 1 works from the configured names and prompts only when the
                            // folder name is empty. A reply of 9 breaks out of the switch and
                            // returns to the menu.
                            if (string.IsNullOrEmpty(folderName.Trim()))
                            {
                                Console.WriteLine("\n Folder name is not specified.");
                                // ReadFolderName returns the matched folder's name, 9, or an empty
                                // string. An empty result skips the search below and ends this
                                // round without reading any metadata.
                                folderName = ReadFolderName();
                                if (folderName.Trim() == "9")
                                {
                                    break;
                                }
                            }
                            //User searching folder with name
                            if (!string.IsNullOrEmpty(folderName.Trim()))
                            {
                               

                                // inputFolderName receives the matched top-level folder. The file
                                // search further down lists that folder's subfolders.
                                sharePointClientContext.verifyFolderonSP(folderName.Trim(), sharePointList.RootFolder.Folders, out bool isfolderpresent, out Folder inputFolderName);

                                if (!isfolderpresent)
                                {
                                    CustomLogging.LogMessage(TracingLevel.INFO, "Folder not found: " + folderName);
                                    Console.WriteLine("\nFolder not fount: " + folderName);

                                    //asking user to read folder name
                                    folderName = ReadFolderName();
                                    if (folderName.Trim() == "9")
                                    {
                                        break;
                                    }
                                    sharePointClientContext.verifyFolderonSP(folderName.Trim(), sharePointList.RootFolder.Folders, out isfolderpresent, out inputFolderName);
                                }

                                // User is trying search with subfolder
                                if (!string.IsNullOrEmpty(SubFolderfolderName.Trim()))
                                {
                                    // The folder is looked up again by the current name.
                                    sharePointClientContext.verifyFolderonSP(folderName.Trim(), sharePointList.RootFolder.Folders, out isfolderpresent, out Folder SubFolder);

                                    // SubFolder is the top-level folder, found again by name. Its
                                    // child folders are loaded here so the subfolder name can be
                                    // looked up among them.
                                    clientContext.Load(SubFolder.Folders);
                                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);


                                    sharePointClientContext.verifyFolderonSP(SubFolderfolderName.Trim(), SubFolder.Folders, out bool isSubfolderpresent, out Folder SubFolderName);

                                    if (!isSubfolderpresent)
                                    {
                                        CustomLogging.LogMessage(TracingLevel.INFO, "Subfolder not found: " + SubFolderfolderName);
                                        Console.WriteLine("\nSubfolder not fount: " + SubFolderfolderName);

                                        //asking user to read subfolder name
                                        SubFolderfolderName = ReadSubfolderName(SubFolder.Folders);
                                        // A 9 from ReadSubfolderName returns to the menu. Any
                                        // other reply has already been matched against the loaded
                                        // child folders and stored in SubFolderfolderName.
                                        if (SubFolderfolderName.Trim() == "9")
                                        {
                                            break;
                                        }
                                    }
                                }

                                //User is trying to search file name in all subfolders

                                if (!string.IsNullOrEmpty(FileNameinSubfolder) && string.IsNullOrEmpty(SubFolderfolderName.Trim()))
                                {
                                    // A file name with no subfolder means the file is searched for
                                    // in every subfolder of the chosen folder. The subfolder that
                                    // holds it becomes SubFolderfolderName, so ReadFileMetadata
                                    // then reads only that subfolder.
                                    Console.WriteLine("\nValidating file...." + FileNameinSubfolder + "\n");

                                    // The child folders of inputFolderName must be loaded before
                                    // ValidateInputFile enumerates them.
                                    clientContext.Load(inputFolderName.Folders);
                                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                                    FolderCollection inputSubFolder = inputFolderName.Folders;

                                    ValidateInputFile(inputSubFolder, FileNameinSubfolder, out File validFile, out Folder FileNameContainSubFolder);
                                    if (validFile == null)
                                    {
                                        Console.WriteLine("File not found in all subfolders from : " + folderName);
                                        Console.Write("\nPlease enter correct file name with extension: ");
                                        // The loop below refuses blank replies, and the loop after
                                        // it checks each reply. A reply of 9 there returns from
                                        // StartsharepointOperation itself, which ends the menu and
                                        // not just this option.
                                        FileNameinSubfolder = Console.ReadLine().Trim();

                                        while (string.IsNullOrEmpty(FileNameinSubfolder.Trim()))
                                        {
                                            Console.Write("Please enter correct file name with extension: ");
                                            FileNameinSubfolder = Console.ReadLine().Trim();
                                        }

                                        while (!string.IsNullOrEmpty(FileNameinSubfolder.Trim()))
                                        {
                                            if (FileNameinSubfolder.Trim() == "9")
                                            {
                                                return;
                                            }
                                            ValidateInputFile(inputSubFolder, FileNameinSubfolder, out validFile, out Folder SubFolderNamewithfileName);
                                            if (validFile == null)
                                            {
                                                Console.Write("Please enter correct file name with extension: ");
                                                FileNameinSubfolder = Console.ReadLine().Trim();

                                                while (string.IsNullOrEmpty(FileNameinSubfolder.Trim()))
                                                {
                                                    Console.Write("Please enter correct file name with extension: ");
                                                    FileNameinSubfolder = Console.ReadLine().Trim();
                                                }
                                            }
                                            else
                                            {
                                                Console.WriteLine("Validated File..." + FileNameinSubfolder);
                                                // The subfolder that held the match replaces
                                                // SubFolderfolderName, and the new value carries
                                                // into later menu rounds.
                                                SubFolderfolderName = SubFolderNamewithfileName.Name;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SubFolderfolderName = FileNameContainSubFolder.Name;
                                    }
                                    Console.WriteLine("\nValidate file...." + FileNameinSubfolder + "\n");
                                    Console.WriteLine("\nFile present in " + folderName + "/" + SubFolderfolderName + "\n");
                                }
                                // ReadFileMetadata checks the folder and subfolder names again
                                // itself and returns without output if either one is not found.
                                ReadFileMetadata(folderName, SubFolderfolderName, FileNameinSubfolder, accessSpecifier);
                            }
                            break;
                        // Option 2 asks for every setting again and may connect to the other site.
                        // That changes the shared context and names that later option 1 rounds
                        // use.
                        case 2:
                            readCustomMenu();
                            break;
                        case 3:
                            return;
                        case 9:
                           break;
                    }
                }
                while (selectedOption != 3);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR, "Error in application: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Looks for an exact, case-sensitive name match in each folder of allSubFolder, in
        /// collection order, and stops at the first folder that has the file. Each folder's files
        /// are loaded with one retried query. Both outputs stay null when no folder matches or the
        /// collection is empty. The collection must already be loaded through clientContext.
        /// </summary>
        public void ValidateInputFile(FolderCollection allSubFolder, string inputfileName, out File returnValidFile, out Folder fileinSubfolder)
        {
            returnValidFile = null;
            fileinSubfolder = null;
            foreach (Folder currentFolder in allSubFolder)
            {
                clientContext.Load(currentFolder.Files);
                clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);
                // Among matches in one folder, the newest by TimeLastModified is taken. Later
                // folders are never compared, so the first folder in order wins even if a later
                // one holds a newer copy.
                returnValidFile = currentFolder.Files.Where(f => f.Name == inputfileName).OrderByDescending(t => t.TimeLastModified).FirstOrDefault();
                if (returnValidFile != null)
                {
                    fileinSubfolder = currentFolder;
                    break;
                }
            }
        }


        /// <summary>
        /// Builds a one-off setting from prompts (access specifier, connection, folder, subfolder,
        /// then file) and calls ReadFileMetadata with it. It overwrites the shared accessSpecifier,
        /// context, list and name fields, so later option 1 rounds use these choices. Errors are
        /// logged and shown but not rethrown, so the caller's menu carries on.
        /// </summary>
        public void readCustomMenu()

        {
            try

            {
                

                Console.Write("\n \nPlease enter file Specifier Public or Private: ");
                string selectedAccessSpecifier = Console.ReadLine().Trim();
                while (string.IsNullOrEmpty(selectedAccessSpecifier.Trim()))
                {
                    Console.WriteLine("\n Please enter file Specifier Public or Private: ");
                    selectedAccessSpecifier = Console.ReadLine().Trim();
                }

                while (!string.IsNullOrEmpty(selectedAccessSpecifier.Trim()))
                {
                    // The comparison ignores letter case and surrounding spaces. The reply is kept
                    // as typed and uppercased only for the lookup.
                    if (selectedAccessSpecifier.ToLower().Trim() != "public" && selectedAccessSpecifier.ToLower().Trim() != "private")
                    {
                        Console.Write("\n Please enter file Specifier Public or Private: ");
                        selectedAccessSpecifier = Console.ReadLine().Trim();
                    }
                    else
                    {
                        break;
                    }
                }

                try
                {
                    bool isSPSiteUrl = sharePointClientContext.GetSPSiteUrlWithDocumentLibrary(selectedAccessSpecifier.ToUpper(), out SPSiteUrl, out SPDocumentLibrary);
                    // The shared specifier changes here even when the lookup has failed.
                    accessSpecifier = selectedAccessSpecifier;
                    
                    if (!isSPSiteUrl)

                    {
                        CustomLogging.LogMessage(TracingLevel.ERROR, "Error while generating sharepoint site Url.");
                        Console.WriteLine("\nEnter ESC to exit.");
                        var key = Console.ReadKey().Key;
                        if (key == ConsoleKey.Escape)

                        {
                            return;
                        }
                        while (key != ConsoleKey.Escape)

                        {
                            if (key == ConsoleKey.Escape)
                            {
                                return;
                            }
                            Console.WriteLine("Please enter ESC to exit.");
                            key = Console.ReadKey().Key;
                        }
                        return;
                    }

                    // Replaces the connection set by StartsharepointOperation, so choosing Public
                    // or Private switches the site for the rest of the session.
                    clientContext = sharePointClientContext.GetClientContext(out web, out sharePointList, SPSiteUrl, SPDocumentLibrary);

                    if (clientContext != null)
                    {
                        Console.WriteLine("Connected to Sharepoint.....");
                        Console.WriteLine("Site URL: " + SPSiteUrl);
                        Console.WriteLine("SP Document library Name: " + SPDocumentLibrary);                       
                    }
                }
                catch (Exception)

                {
                    // This inner catch covers only the lookup and the connection. Errors after
                    // this point reach the outer catch.
                    Console.WriteLine("Error in SharePoint connection.");                   
                    return;
                }

                clientContext.Load(sharePointList.RootFolder.Folders);
                clientContext.ExecuteQueryWithIncrementalRetry(3, 3);
                //Read folder name
                string foldName = ReadFolderName();
                if (foldName.Trim() == "9")
                {
                    return;
                }
                // The matched folder supplies the child folders that the subfolder prompt checks
                // against.
                sharePointClientContext.verifyFolderonSP(foldName.Trim(), sharePointList.RootFolder.Folders, out bool isfolderPresent, out Folder folder);

                // The child folders are loaded before ReadSubfolderName, which filters them in
                // memory.
                clientContext.Load(folder.Folders);
                clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                //Read subfolder name
                string SubfoldName = ReadSubfolderName(folder.Folders);
                if (SubfoldName.Trim() == "9")
                {
                    return;
                }
                sharePointClientContext.verifyFolderonSP(SubfoldName.Trim(), folder.Folders, out bool isSubfolderPresent, out Folder subfolder);

                // A matched subfolder means the file is picked from that subfolder's loaded files.
                // A null subfolder falls to the branch that searches every subfolder for a typed
                // file name.
                if (subfolder != null)

                {
                    clientContext.Load(subfolder.Files);
                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);
                    //User seleted file....

                    string filenameRead = ReadFileName(subfolder.Files);
                    // ReadFileName has already stored the chosen name in FileNameinSubfolder,
                    // which is passed to ReadFileMetadata below. Its return value is used only for
                    // the 9 check.
                    if (filenameRead.Trim() == "9")
                    {
                        return;
                    }
                }
                else

                {
                    // This first reply is not checked for 9. An empty reply skips the search, so
                    // ReadFileMetadata then reads every file in the subfolders it selects.
                    Console.Write("Enter file name with extension: ");
                    FileNameinSubfolder = Console.ReadLine().Trim();
                    if (!string.IsNullOrEmpty(FileNameinSubfolder))
                    {
                        Console.WriteLine("Validating file...." + FileNameinSubfolder + "\n");
                        clientContext.Load(folder.Folders);
                        clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                        FolderCollection inputSubFolder = folder.Folders;
                        ValidateInputFile(inputSubFolder, FileNameinSubfolder, out File validFile, out Folder subfolderwithfileName);

                        if (validFile == null)
                        {
                            Console.WriteLine("File not found in all subfolders from : " + folder.Name);
                            Console.Write("\nPlease enter correct file name with extension: ");
                            FileNameinSubfolder = Console.ReadLine().Trim();
                            // An empty reply ends this loop with no file chosen.
                            while (!string.IsNullOrEmpty(FileNameinSubfolder.Trim()))
                            {
                                if (FileNameinSubfolder.Trim() == "9")
                                {
                                    return;
                                }
                                ValidateInputFile(inputSubFolder, FileNameinSubfolder, out validFile, out Folder SubFolderNamewithfileName);
                                if (validFile == null)
                                {
                                    Console.WriteLine("Please Enter correct file name with extension: ");
                                    FileNameinSubfolder = Console.ReadLine().Trim();
                                }
                                else
                                {
                                    Console.WriteLine("Validated File..." + FileNameinSubfolder);
                                    // The subfolder that holds the file becomes
                                    // SubFolderfolderName, so ReadFileMetadata narrows to it.
                                    SubFolderfolderName = SubFolderNamewithfileName.Name;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            SubFolderfolderName = subfolderwithfileName.Name;
                        }
                    }
                }
                // ReadFolderName updates folderName, so it holds the name just entered.
                ReadFileMetadata(folderName, SubFolderfolderName, FileNameinSubfolder, selectedAccessSpecifier);
            }
            catch (Exception ex)
            {
               
                // Exceptions stop here and are not rethrown, so the caller's menu loop continues.
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.Message);
                Console.WriteLine("Error in application: " + ex.Message);
            }

        }

        /// <summary>
        /// Prompts for a file name and checks it against files, which must already be loaded, by
        /// exact case-sensitive match. It asks again until it gets a match, a 9 or an empty reply.
        /// Each reply is stored in the shared FileNameinSubfolder, which callers read afterwards.
        /// It returns the last reply: the matched name, 9, or an empty string.
        /// </summary>
        public string ReadFileName(FileCollection files)

        {
            File file = null;
            Console.Write("Enter file name with extension: ");
            FileNameinSubfolder = Console.ReadLine().Trim();

            while (!string.IsNullOrEmpty(FileNameinSubfolder.Trim()))
            {
                if (FileNameinSubfolder.Trim() == "9")
                {
                    return FileNameinSubfolder.Trim();
                }

                // The lambda reads the static field, so it sees the current reply. The file that
                // is found is not returned; only its name is kept.
                file = files.Where(f => f.Name == FileNameinSubfolder).OrderByDescending(t => t.TimeLastModified).FirstOrDefault();
                if (file == null)
                {
                    Console.WriteLine("Please Enter correct file name with extension: ");
                    FileNameinSubfolder = Console.ReadLine().Trim();
                }
                else
                {
                    Console.WriteLine("Validated File..." + FileNameinSubfolder);                   
                    break;
                }
            }
            return FileNameinSubfolder;
        }

        /// <summary>
        /// Asks for a top-level folder name until verifyFolderonSP finds it. It stores the reply in
        /// the static folderName. Returns "9" unchanged; otherwise it returns the name of the
        /// matched folder, or an empty string after an error.
        /// </summary>
        public string ReadFolderName()

        {
            Folder inputFolderName  = null;
            try

            {

                // The top-level folders are reloaded on every call, so the check sees the folders
                // as they are now.
                clientContext.Load(sharePointList.RootFolder.Folders);
                clientContext.ExecuteQueryWithIncrementalRetry(3, 3);
                Console.Write("\nEnter Folder name: ");
                folderName = Console.ReadLine().Trim();

                while (string.IsNullOrEmpty(folderName.Trim()))
                {
                    Console.WriteLine("Folder name should not be empty.");
                    folderName = Console.ReadLine().Trim();
                }



                while (!string.IsNullOrEmpty(folderName.Trim()))
                {
                    if (folderName.Trim() == "9")
                    {
                        // folderName still holds 9 when it is returned here, so callers compare
                        // the result with 9.
                        return folderName;
                    }

                    // The return value of verifyFolderonSP drives the loop; its out flag is not
                    // used here.
                    bool isFolder = sharePointClientContext.verifyFolderonSP(folderName.Trim(), sharePointList.RootFolder.Folders,out bool isFoldervalid, out inputFolderName);
                    if (!isFolder)
                    {
                        Console.Write("Please Enter correct Folder name: ");
                        folderName = Console.ReadLine().Trim();

                        while (string.IsNullOrEmpty(folderName.Trim()))
                        {
                            Console.WriteLine("Folder name should not be empty.");
                            folderName = Console.ReadLine().Trim();
                        }
                    }
                    else

                    {
                        Console.WriteLine("Validated Folder: " + folderName);
                        break;
                    }
                }
            }
            catch (Exception ex)

            {
                // After an error the method still returns normally, using whatever inputFolderName
                // holds at that point.
                Console.WriteLine("Error while reading Folder Name: " + ex.Message);
            }
            return inputFolderName != null ? inputFolderName.Name : string.Empty;
        }

        /// <summary>
        /// Prompts for a subfolder name and matches it exactly against Subfcol, which must already
        /// be loaded, asking again until a match, a 9 or an empty reply. The reply is stored in the
        /// shared SubFolderfolderName and returned as typed, so an empty string means no subfolder
        /// was chosen. The matched folder object is not returned; callers look it up again with
        /// verifyFolderonSP.
        /// </summary>
        public string ReadSubfolderName(FolderCollection Subfcol)

        {
            Folder inputFolderName = null ;
            Console.Write("Enter subfolder name: ");
            SubFolderfolderName = Console.ReadLine().Trim();

            while (!string.IsNullOrEmpty(SubFolderfolderName.Trim()))
            {
                if (SubFolderfolderName.Trim() == "9")
                {
                    return SubFolderfolderName;
                }
                // The TimeLastModified ordering matters only when several child folders share a
                // name. The first folder after sorting is taken.
                inputFolderName  = Subfcol.Where(f => f.Name == SubFolderfolderName).OrderByDescending(t => t.TimeLastModified).FirstOrDefault();
                if (inputFolderName == null)
                {
                    Console.Write("Please Enter correct subfolder name: ");
                    SubFolderfolderName = Console.ReadLine().Trim();
                }
                else
                {
                    Console.WriteLine("Validated subfolder..." + SubFolderfolderName);
                    break;
                }
            }
            return SubFolderfolderName;
        }

        /// <summary>
        /// Verifies the folder, picks the subfolders to read, loads each one's files, and adds one
        /// row per readable file with its GUID, Description, Classification and view and download
        /// links. It reads the subfolder named by inputSubFolderName, or all child folders when
        /// that is empty. It reads exact matches of inputfileName, or all files when that is empty.
        /// Rows from all subfolders go into one CSV written at the end, so any early return writes
        /// nothing.
        /// </summary>
        public void ReadFileMetadata(string inputfolderName, string inputSubFolderName,string inputfileName,string accessSpecifier)
        {
            Folder subfolderName = null;
            Folder folName = null;
            File file = null;

            try
            {
                // For Private, the user must confirm with Y. A 9 counts only as the first key;
                // after that only Escape leaves, and every other key asks again.
                if (accessSpecifier.ToLower() == "private")
                {
                    Console.WriteLine("\nFile access specifier is 'Private' therefore you have to enable Public view link for file.");
                    Console.WriteLine("Enter Y to continue without public view link  otherwise press 9 key to get main MENU  ");
                    var key = Console.ReadKey().Key;
                    if (key == ConsoleKey.D9)
                    {
                        return;
                    }
                    while (key != ConsoleKey.Y)
                    {
                        if (key == ConsoleKey.Escape)
                        {
                            return;
                        }
                        Console.WriteLine("\nPlease enter Y to Continue:");
                        key = Console.ReadKey().Key;
                    }
                }
                if (!string.IsNullOrEmpty(inputfolderName))
                {

                    StringBuilder csvFileName = new StringBuilder();
                    // The CSV name is fixed before any folder work. If it comes back empty, rows
                    // are still gathered but nothing is written.
                    csvFileName.Append(csvFileHelper.GetCSVFileName(accessSpecifier));
                    // Declared dynamic because it holds either a loaded FolderCollection or a LINQ
                    // sequence over one. The foreach below works on either.
                    dynamic allSubFolder = null;

                    sharePointClientContext.verifyFolderonSP(inputfolderName.Trim(), sharePointList.RootFolder.Folders, out bool isFolderValid, out folName);


                    // An unknown folder ends the method with no output.
                    if (!isFolderValid)
                    {
                        CustomLogging.LogMessage(TracingLevel.INFO, "Folder not found: " + inputfolderName);
                        Console.WriteLine("\nFolder not fount: " + inputfolderName);
                        return;
                    }
                    CustomLogging.LogMessage(TracingLevel.INFO, "loding " + inputSubFolderName + "from :" + inputfolderName);
                    FolderCollection Subfolders = folName.Folders;
                    // Subfolders must be loaded before verifyFolderonSP or the loop reads them.
                    // The collection object taken into Subfolders above is the same one that gets
                    // filled here.
                    clientContext.Load(folName.Folders);
                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                    FileCollection inputFile = null;
                    string isubfolder = string.Empty;
                    if (!string.IsNullOrEmpty(inputSubFolderName))
                    {
                        
                        sharePointClientContext.verifyFolderonSP(inputSubFolderName.Trim(), Subfolders, out bool isSubfolderpresent, out subfolderName);
                        if (!isSubfolderpresent)
                        {
                            CustomLogging.LogMessage(TracingLevel.INFO, "Subfolder not found: " + inputSubFolderName);
                            Console.WriteLine("\nSubfolder not fount: " + inputSubFolderName);
                            return;

                        }
                        // Filtering by the matched folder's name turns the single subfolder into a
                        // sequence, so the loop below handles both cases the same way. The filter
                        // runs lazily, when the foreach enumerates it.
                        allSubFolder = Subfolders.Where(f => f.Name == subfolderName.Name).OrderByDescending(t => t.TimeLastModified);
                        Console.WriteLine("\nTotal Subfolder count: 1 Subfolder Name: " + SubFolderfolderName);
                        CustomLogging.LogMessage(TracingLevel.INFO, "Total Subfolder count: 1 Sub folder Name: " + SubFolderfolderName);
                        
                    }
                    else
                    {
                        allSubFolder = folName.Folders;
                        Console.WriteLine("\nTotal subfolder(s) count : " + folName.Folders.Count);
                        CustomLogging.LogMessage(TracingLevel.INFO, "Total Subfolder(s) count : " + folName.Folders.Count);

                    }
                    MetadataFileSpecifier metadataFileSpecifier = new MetadataFileSpecifier();

                    // Every column name written below must exist in the table this returns. A
                    // missing column makes the DataRow indexer throw, and the per-file catch then
                    // drops that file's row.
                    DataTable csvTable = csvFileHelper.GetColumnHeader(metadataFileSpecifier);

                    // Counts the subfolders visited; the completion message reports it.
                    int intCounter = 0;
                    foreach (Folder SFolderName in allSubFolder)
                    {
                        intCounter++;
                        Console.WriteLine("\nProcessing #" + intCounter + " Subfolder " + SFolderName.Name);
                        CustomLogging.LogMessage(TracingLevel.INFO, "Processing #" + intCounter + " Sub folder " + SFolderName.Name);

                        isubfolder = SFolderName.Name;

                        // One retried query per subfolder loads its files before any filtering.
                        clientContext.Load(SFolderName.Files);
                        clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                        inputFile = SFolderName.Files;

                        Console.WriteLine("\nloding files from :" + folderName + "/" + SFolderName.Name);
                        CustomLogging.LogMessage(TracingLevel.INFO, "loding files from :" + folderName + "/" + SFolderName.Name);

                        #region User provied file name not empty
                        dynamic files = null;

                        // With a file name, each subfolder is filtered to that name; without one,
                        // every file in the subfolder is read.
                        if (!string.IsNullOrEmpty(inputfileName))
                        {
                            
                            // Only an exact name match counts, as in ValidateInputFile. The single
                            // result only tests whether anything matches; the query below then
                            // takes every matching file, newest first.
                            file = inputFile.Where(f => f.Name == inputfileName).OrderByDescending(t => t.TimeLastModified).FirstOrDefault();

                            if (file == null)
                            {
                                CustomLogging.LogMessage(TracingLevel.INFO, "File not found: " + inputfileName);
                                Console.WriteLine("\nFile not found: " + inputfileName);
                                // This prompt expects an exact name, as does the match that follows.
                                string fileNameUserRead = ReadFileName(inputFile);
                                // A 9 returns from the whole method, so rows already gathered from
                                // earlier subfolders are not written.
                                if (fileNameUserRead.Trim() == "9")
                                {
                                    return;
                                }
                                // The new name applies only to this subfolder. Later subfolders
                                // are still filtered by inputfileName, even though ReadFileName
                                // has also changed the shared FileNameinSubfolder.
                                files = inputFile.Where(f => f.Name == fileNameUserRead).OrderByDescending(t => t.TimeLastModified);
                            }
                            else
                            {

                                files = inputFile.Where(f => f.Name == inputfileName).OrderByDescending(t => t.TimeLastModified);
                            }                           
                        }
                        else
                        {
                            files = inputFile;
                        }
                       
                        List<File> allFiles = new List<File>();
                        // The query is copied into a list so Count can be read. The loop below
                        // iterates the original sequence, which yields the same files again.
                        allFiles.AddRange(files);
                        #endregion
                        Console.WriteLine("\nTotal files in :" + folderName + "/" + SFolderName.Name + " = " + allFiles.Count);
                        CustomLogging.LogMessage(TracingLevel.INFO, "Total files in :" + folderName + " / " + SFolderName.Name + " = " + allFiles.Count);

                        #region Files  present in directory
                        // With no files to read, this subfolder adds no rows. The message below
                        // appears only when a file name was given.
                        if (allFiles.Count > 0)
                        {
                            int intFileCounter = 0;

                            foreach (File fl in files)
                            {
                                // Counts every attempt, including files whose row the catch drops,
                                // so the processed total can be larger than the number of rows
                                // added.
                                intFileCounter++;

                                Console.WriteLine("Reading #" + intFileCounter + " file: " + fl.Name + "\n");

                                try
                                {
                                    #region Application listing view checker

                                    // Loading the file and loading its list item are two separate
                                    // retried queries for each file.
                                    clientContext.Load(fl);
                                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);
                                    // Description and Classification are requested by name because
                                    // the indexer reads them for the CSV row. A field that was
                                    // not loaded cannot be read from the item.
                                    clientContext.Load(fl.ListItemAllFields, item => item["Description"], item => item["Classification"]);
                                    clientContext.Load(fl.ListItemAllFields);
                                    clientContext.ExecuteQueryWithIncrementalRetry(3, 30000);

                                    #endregion

                                    string publicDownloadUrl = string.Empty;
                                    // Keeps only the scheme, host and port of the context URL and
                                    // appends the file's server-relative path, which already
                                    // starts with a slash. The result is the file's direct
                                    // address.
                                    string privateViewURL = new Uri(clientContext.Url).GetLeftPart(UriPartial.Authority) + fl.ServerRelativeUrl;
                                    // The out value is discarded. The returned link serves as the
                                    // public view URL and as the input for the public download
                                    // link below.
                                    string publicViewUrl = sharePointClientContext.GeneratePublicURL(clientContext, privateViewURL, SPSiteUrl, out _);

                                    #region generating tiny url

                                    StringBuilder sbfileDownload = new StringBuilder();
                                    // The parts are joined as they are, so
                                    // privateFileUrlForDownload must fit between the site URL and
                                    // the slash-led file path.
                                    sbfileDownload.Append(SPSiteUrl);
                                    sbfileDownload.Append(privateFileUrlForDownload);
                                    sbfileDownload.Append(fl.ServerRelativeUrl);
                                    // The full download address goes into the query string escaped,
                                    // and the response body becomes the private download link.
                                    // This makes one web request per file, and a failure there
                                    // lands in the catch below.
                                    Uri uri = new Uri("http://tinyurl.com/api-create.php?url=" + Uri.EscapeDataString(sbfileDownload.ToString()));
                                    WebClient webClient = new WebClient();
                                    string privateDownloadUrl = webClient.DownloadString(uri);
                                    publicDownloadUrl = sharePointClientContext.GeneratePublicDownloadURL(clientContext, publicViewUrl, SPSiteUrl, publicFileUrlForDownload, out _);
                                    #endregion

                                    #region decide the Access specifier
                                    string spURL = string.Empty;
                                    string ContentURL=string.Empty;                                    

                                    // The specifier chooses which pair of links fills Contenturl
                                    // and SHAREPOINTVIEWURL__C, and any value other than public or
                                    // private leaves both empty. All four links are written to
                                    // their own columns either way.
                                    if (accessSpecifier.ToLower() == "public")
                                    {
                                        spURL = publicViewUrl;
                                        ContentURL = publicDownloadUrl;

                                    }
                                    if (accessSpecifier.ToLower() == "private")
                                    {
                                        spURL = privateViewURL;
                                        ContentURL= privateDownloadUrl;
                                    }
                                    #endregion

                                    #region Generate  csv
                                    DataRow dr = csvTable.NewRow();

                                    dr["Title"] =fl.Name;
                                    // UniqueId is the file's GUID. Description and Classification
                                    // come from the item fields loaded above.
                                    dr["FileGUID__c"] =fl.UniqueId;                                   
                                    dr["Description"] = fl.ListItemAllFields["Description"];
                                    dr["GNT__Classification__c"] = fl.ListItemAllFields["Classification"];
                                    dr["PrivateViewURL__c"] = privateViewURL;
                                    dr["PublicViewURL__c"] = publicViewUrl;
                                    dr["PrivateDownloadURL__c"] = privateDownloadUrl;
                                    dr["PublicDownloadURL__c"] = publicDownloadUrl;
                                    // LinkedEntity gets the name of the subfolder that holds the
                                    // file.
                                    dr["LinkedEntity"] = isubfolder;
                                    dr["Contenturl"] = ContentURL;
                                    dr["SHAREPOINTVIEWURL__C"] = spURL;
                                    csvTable.Rows.Add(dr);
                                    #endregion

                                }
                                catch (Exception)
                                {
                                    CustomLogging.LogMessage(TracingLevel.ERROR, "Error in reading file: " + fl.Name);
                                    Console.WriteLine("Error in reading file: " + fl.Name);
                                    // An error on a single file leaves only its row out. The
                                    // other files are still read and written.
                                    continue;
                                   
                                }
                            }

                            // Logged once for each subfolder that had files to read.
                            CustomLogging.LogMessage(TracingLevel.INFO, " Total file(s) processed : " + intFileCounter + " from " + isubfolder);
                            Console.WriteLine(" Total file(s) processed : " + intFileCounter + " from " + folderName + " / " + isubfolder);
                            Console.WriteLine("---------------------------------------------------------------------------------------------------");
                        }
                        else
                        {
                            // An empty subfolder is reported only when a specific file was asked
                            // for. When all files are read, an empty subfolder is passed over
                            // without a message.
                            if (!string.IsNullOrEmpty(inputfileName))
                            {
                                Console.WriteLine("No file(s) present in : " + isubfolder);
                                Console.WriteLine("-------------------------------------------DONE----------------------------------------------------");

                                if (!string.IsNullOrEmpty(SubFolderfolderName)) CustomLogging.LogMessage(TracingLevel.INFO, "No file(s) presents in :" + new Uri(clientContext.Url).GetLeftPart(UriPartial.Authority) + subfolderName.ServerRelativeUrl);
                                else CustomLogging.LogMessage(TracingLevel.INFO, "No file(s) presents in :" + new Uri(clientContext.Url).GetLeftPart(UriPartial.Authority) + folName.ServerRelativeUrl);
                            }
                        }
                        #endregion
                    }
                    // Rows from every subfolder are written together; with no rows, no file is
                    // created.
                    if (csvTable.Rows.Count > 0)
                    {
                        try
                        {

                            if (!string.IsNullOrEmpty(csvFileName.ToString()))
                            {
                                // The last argument combines folderName, the specifier and a new
                                // GUID, so each call gets a distinct name.
                                csvFileHelper.writeMetadatainCSV(csvTable, csvFileName.ToString(), folderName + "_" + accessSpecifier + " " + Guid.NewGuid().ToString(), out isfileWrite);
                                if (isfileWrite)
                                {
                                    CustomLogging.LogMessage(TracingLevel.INFO, " #" + intCounter + "  subfolder processing done from folder : " + folderName );
                                    Console.WriteLine(" #" + intCounter + " subfolder processing done from folder : " + folderName);
                                    Console.WriteLine("-------------------------------------------DONE----------------------------------------------------");
                                }
                            }
                        }
                        catch (Exception)

                        {
                            // A write error is logged but not shown on the console.
                            CustomLogging.LogMessage(TracingLevel.ERROR, "Error in writing file: " + folderName);
                            return;
                        }

                    }
                }
                else
                {
                    CustomLogging.LogMessage(TracingLevel.INFO, "No folder(s) presents in :" + new Uri(clientContext.Url).GetLeftPart(UriPartial.Authority) + folName.ServerRelativeUrl);
                }


            }
            catch (Exception ex)
            {
                // Any other error ends the method here after it is logged and printed; it is not
                // rethrown.
                CustomLogging.LogMessage(TracingLevel.ERROR, ex.Message);
                Console.WriteLine("Error proceesing file: " + ex.Message);
            }
        }
    }
}
