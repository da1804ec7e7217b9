/*
 * Console entry point that sets up logging and then runs the SharePoint metadata operation. Any
 * exception that reaches here is logged and shown, and the window then waits until Escape is
 * pressed before exiting.
 */
using System;
using System.Linq;

namespace ReadSPDocumentLibFileMetadata
{
    class Program
    {
        static void Main(string[] args)
        {
            // Must come before any LogMessage call, since the logger is only created here.
            CustomLogging.Initialize();
            CustomLogging.LogMessage(TracingLevel.INFO, "Start");
            SharePointHelper _sharePointHelper = new SharePointHelper();
            try
            {
                Console.WriteLine("****Read file metadata from sharepoint document****\n");
                _sharePointHelper.StartsharepointOperation();
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR,ex.Message);
                Console.WriteLine("Error in Application" + ex.Message);
                Console.WriteLine("Enter ESC to exit.");

                // Escape as the first key exits at once; any other key starts a loop that keeps
                // prompting until Escape is read.
                ConsoleKey response = Console.ReadKey().Key;
                if (response == ConsoleKey.Escape)
                {
                    return;
                }

                while (response != ConsoleKey.Escape)
                {
                    if (response == ConsoleKey.Escape)
                    {
                        return;
                    }
                    Console.WriteLine("Please enter ESC to exit.");
                    response = Console.ReadKey().Key;
                }
            }
        }
    }
}
