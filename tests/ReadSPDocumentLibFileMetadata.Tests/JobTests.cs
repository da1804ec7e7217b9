/*
 * These tests drive the program end to end in two ways. ProgramRun starts the built program in a
 * terminal, sends it keys and waits for its console text. Other tests call SharePointHelper in
 * this process, with console input and output redirected by TestSite.WithConsole. Each test then
 * checks the prompts, the exported CSV rows, the log file or the retry count. The constructor
 * touches TestSite first, so the sample site, the local URL shortener, the proxy and the working
 * directory are ready before any test runs.
 */
using Microsoft.SharePoint.Client;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ReadSPDocumentLibFileMetadata.Tests
{
    /// <summary>
    /// One test a job of the program.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is the menu prompt the program writes each time it waits for a menu key.
        /// </summary>
        private const string Prompt = "Please select your option:";

        public JobTests()
        {
            // Ensure has an empty body. Calling it only makes TestSite's static constructor run
            // before the test uses the site.
            TestSite.Ensure();
        }

        [Fact]
        public void Start_asks_for_the_specifier_connects_and_shows_the_settings_and_the_menu()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Expect("Please enter file Specifier Public or Private: ");
                // "shared" is neither Public nor Private, so the same question is asked a second
                // time. Input typed into the terminal ends with a carriage return, not a newline.
                run.Send("shared\r");
                run.Expect("Please enter file Specifier Public or Private: ");
                run.Send("public\r");
                run.Expect("Get PUBLIC files.");
                run.Expect("Site URL: https://example.sharepoint.com/sites/Public");
                run.Expect("SP Document library Name: Documents");
                run.Expect("****Menu****");
                run.Expect(Prompt);
                // Menu keys are sent alone, with no Enter, because the menu reads a single key.
                // Key 3 ends the program.
                run.Send("3");
                run.ExpectExit();
            }
        }

        [Fact]
        public void Settings_mistakes_are_reported_and_wait_for_Esc()
        {
            // An empty Public site URL makes the settings check fail before the menu is shown.
            using (ProgramRun run = new ProgramRun("AccessSpecifier=Public", "PublicsiteUrl="))
            {
                run.Expect("SP Site URL is not specified in current settings.");
                run.Expect("Enter ESC to exit.");
                run.Send("\u001b");
                run.ExpectExit();
            }
            // The Private site has no Archive library in TestSite's layout, and the program
            // reports this as an invalid setting.
            using (ProgramRun run = new ProgramRun("AccessSpecifier=Private", "SPPrivateDocumentLibrary=Archive"))
            {
                run.Expect("Please put valid Site Setting in App.config file...");
                run.Expect("Error in Application");
                run.Expect("Enter ESC to exit.");
                run.Send("\u001b");
                run.ExpectExit();
            }
        }

        [Fact]
        public void Menu1_asks_again_for_a_folder_not_found_exports_the_file_from_its_subfolder_and_goes_on_with_the_specifier_of_menu2()
        {
            // Nope is not a folder of the library, so the first menu 1 asks for a folder name. The
            // answer 9 is not one either, and the program returns to the menu. b.txt is then
            // looked for in the subfolders of Reports and is found in Sub2.
            using (ProgramRun run = new ProgramRun("AccessSpecifier=Private", "folderName=Nope", "FileNameinSubfolder=b.txt"))
            {
                run.Expect(Prompt);
                run.Send("1");
                run.Expect("Folder not fount: Nope");
                run.Expect("Enter Folder name: ");
                run.Send("9\r");
                run.Expect(Prompt);
                run.Send("1");
                run.Expect("Enter Folder name: ");
                run.Send("Reports\r");
                run.Expect("File present in Reports/Sub2");
                run.Expect("Enter Y to continue");
                // The Y confirms the Private export.
                run.Send("y");
                run.Expect("File created success");
                run.Expect(Prompt);
                run.Send("2");
                run.Expect("Please enter file Specifier Public or Private: ");
                run.Send("Public\r");
                run.Expect("Enter Folder name: ");
                run.Send("Reports\r");
                run.Expect("Enter subfolder name: ");
                run.Send("Sub1\r");
                run.Expect("Enter file name with extension: ");
                run.Send("a.txt\r");
                run.Expect("File created success");
                run.Expect(Prompt);
                // No Y is asked now: the export is a Public one.
                run.Send("1");
                // The CSV folder lies under the copy's AppBase, two levels above the bin/Debug
                // folder the program runs from.
                run.Expect("File created success at : " + run.AppBase + "/Output Files/Public/");
                run.Expect(Prompt);
                run.Send("3");
                run.ExpectExit();

                // This expects the header plus one row. Splitting on commas works here only
                // because none of this row's fields holds a comma. By the header order, index 6 is
                // PrivateDownloadURL__c, 8 is LinkedEntity, 9 is Contenturl and 10 is
                // SHAREPOINTVIEWURL__C.
                string[] lines = TestSite.CsvLines(run.AppBase, "Private");
                Assert.Equal(2, lines.Length);
                string[] row = lines[1].Split(',');
                Assert.Equal("\"b.txt\"", row[0]);
                Assert.StartsWith("\"http://tinyurl.com/", row[6]);
                Assert.Equal("\"Sub2\"", row[8]);
                Assert.Equal(row[6], row[9]);
                Assert.Equal("\"https://example.sharepoint.com/sites/Private/Documents/Reports/Sub2/b.txt\"", row[10]);
            }
        }

        [Fact]
        public void Menu2_exports_the_file_of_the_validated_name_alone()
        {
            // No subfolder: the file is searched by its exact name across the subfolders first.
            TestSite.ClearCsv("Public");
            // The input lines are, in order: the specifier, the folder, an empty subfolder and the
            // file name "a". "a" matches no file exactly in any subfolder, so the program asks
            // again, and "a.txt" is then accepted.
            string output = TestSite.WithConsole("Public\nReports\n\na\na.txt\n", () => new SharePointHelper().readCustomMenu());

            Assert.Contains("File not found in all subfolders from : Reports", output);
            string[] lines = TestSite.CsvLines(TestSite.AppBase, "Public");
            // The split is on "," with its quotes, because Description itself holds a comma. As a
            // result row[0] keeps its opening quote and row[10] its closing one.
            string[] row = lines.Skip(1).Single().Split(new[] { "\",\"" }, StringSplitOptions.None);
            Assert.Equal("Say \"\"hi\"\", then go", row[2]);
            Assert.Equal("Public", row[3]);
            Assert.Equal("https://example.sharepoint.com/sites/Public/Documents/Reports/Sub1/a.txt", row[4]);
            Assert.StartsWith("http://tinyurl.com/", row[6]);
            Assert.Equal("https://example.sharepoint.com/sites/Public/_layouts/15/download.aspx?share=" + row[5].Split('/')[6], row[7]);
            Assert.Equal(row[7], row[9]);
            Assert.Equal(row[5], row[10].TrimEnd('"'));
        }

        [Fact]
        public void Esc_at_the_menu_ends_the_program()
        {
            using (ProgramRun run = new ProgramRun("AccessSpecifier=Public"))
            {
                run.Expect(Prompt);
                run.Send("\u001b");
                run.ExpectExit();
            }
        }

        [Fact]
        public void Messages_are_logged_to_the_log_file_through_Log4Net_config()
        {
            string message = "logged " + Guid.NewGuid();
            CustomLogging.LogMessage(TracingLevel.WARN, message);
            CustomLogging.LogMessage(TracingLevel.OFF, message + " off");

            // FileShare.ReadWrite lets the log be opened while the logging still holds it open for
            // writing.
            using (StreamReader log = new StreamReader(new FileStream(Path.Combine(TestSite.AppBase, "Output Files", "ReadSPDocumentLibFileMetadata.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = log.ReadToEnd();
                Assert.Contains("WARN  ReadSPDocumentLibFileMetadata - " + message + Environment.NewLine, text);
                Assert.DoesNotContain(message + " off", text);
            }
        }

        [Fact]
        public void Throttled_query_is_retried_until_it_passes()
        {
            // The server answers 429, then 503, then 200. With retryCount 3 and delay 1, the
            // method waits 1 ms and then 2 ms, and succeeds on the third request.
            using (StatusServer server = new StatusServer(429, 503, 200))
            using (ClientContext context = server.Context())
            {
                context.ExecuteQueryWithIncrementalRetry(3, 1);
                Assert.Equal(3, server.Requests);
            }
        }
    }
}
