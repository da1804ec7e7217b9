/*
 * Writes tabular metadata to CSV files on local disk. GetColumnHeader builds an empty DataTable
 * whose columns mirror the public properties of MetadataFileSpecifier. GetCSVFileName resolves the
 * output folder for a public or private run and creates it if needed. writeMetadatainCSV replaces
 * any existing file by calling DataTableToCsv. Both folder settings are read once from app
 * settings into static fields shared by every instance.
 */
using ReadSPDocumentLibFileMetadata.Models;
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using System.IO;

namespace ReadSPDocumentLibFileMetadata
{
    class csvFileHelper
    {
        /// <summary>
        /// Read when the type is first used; a missing key makes the AppSettings indexer return
        /// null, so ToString throws and the class fails to initialize.
        /// </summary>
        static readonly string PublicCSVFilePath = ConfigurationManager.AppSettings["PublicCSVFilepath"].ToString();
        static readonly string PrivateCSVFilePath = ConfigurationManager.AppSettings["PrivateCSVFilepath"].ToString();


        /// <summary>
        /// The path is formed by plain string concatenation, so filePath must already end with a
        /// separator for the file to land inside that folder.
        /// </summary>
        public void writeMetadatainCSV(DataTable dt, string filePath, string fileName, out bool isFileWrite)
        {
            // Any exception is logged and swallowed here, not rethrown, so callers learn of
            // failure only through this flag staying false.
            isFileWrite = false;
            try
            {
                // An old file is deleted first; the else branch only logs that no earlier file
                // existed.
                if (File.Exists(filePath + fileName + ".csv"))
                    File.Delete(filePath + fileName + ".csv");
                else
                    CustomLogging.LogMessage(TracingLevel.INFO,"File not created:  " + filePath + fileName + ".csv");


                // A failure inside DataTableToCsv is logged there, rethrown, and then logged again
                // by the catch below.
                DataTableToCsv(dt, filePath + fileName + ".csv");
                Console.WriteLine("File created success at : " + filePath + fileName + ".csv");
                CustomLogging.LogMessage(TracingLevel.INFO,"File created success:  " + filePath + fileName + ".csv");
                // Reached only after the whole file has been written.
                isFileWrite = true;
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR,ex.Message);
                Console.WriteLine("Error in file creation : " + filePath + fileName + ".csv");
                Console.WriteLine("Error Message : " + ex.Message + "\n");
            }
        }
        /// <summary>
        /// creating column header
        /// </summary>
        /// <param name="obj">MetadataFileSpecifier objet contains data properties</param>
        /// <returns></returns>
        public DataTable GetColumnHeader(MetadataFileSpecifier obj)
        {
            // Each column gets the DataColumn default type, string, and is named after one
            // property.
            DataTable dtColumns = new DataTable();
            var properties = typeof(MetadataFileSpecifier).GetProperties();
            foreach (var pr in properties)
                dtColumns.Columns.Add(pr.Name);
            dtColumns.AcceptChanges();
            return dtColumns;
        }

        /// <summary>
        /// Writing datatable content in csv
        /// </summary>
        /// <param name="dt">Datatable to be written</param>
        /// <param name="csvFile">csvfile name</param>
        public void DataTableToCsv(DataTable dt, string csvFile)
        {
            StringBuilder fileContent = new StringBuilder();

            // Every header is wrapped in quotes and inner quotes are doubled, e.g. He said "hi"
            // becomes "He said ""hi""".
            var headers = dt.Columns.Cast<DataColumn>().Select(column => "\"" + column.ColumnName.Replace("\"", "\"\"") + "\"").ToArray();

            fileContent.AppendLine(string.Join(",", headers));
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Fields are quoted the same way; a DBNull value turns into an empty quoted
                    // field because its ToString is empty.
                    var fields = row.ItemArray.Select(field => "\"" + field.ToString().Replace("\"", "\"\"") + "\"").ToArray();
                    fileContent.AppendLine(string.Join(",", fields));
                }

                // The whole file is built in memory and written in one call, overwriting any
                // existing file, using the system's default code page.
                File.WriteAllText(csvFile, fileContent.ToString(), Encoding.Default);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(TracingLevel.ERROR,ex.Message);
                throw;
            }
        }


        /// <summary>
        /// get csv file name based on access specifier
        /// (Public or Private)
        /// </summary>
        /// <param name="accessSpecifier"></param>
        /// <returns></returns>
        public string GetCSVFileName(string accessSpecifier)
        {
            // Dropping the last two segments moves two folders up, e.g. C:\app\bin\Debug gives
            // C:/app, then "/" and the configured folder are appended.
            string[] appfolder = Directory.GetCurrentDirectory().Split(Path.DirectorySeparatorChar);
            string csvFilePath = string.Empty;

            // The comparison ignores case; any value other than "public", including a typo,
            // selects the private folder.
            if (accessSpecifier.ToUpper() == "PUBLIC")
            {
                csvFilePath = string.Join("/", appfolder.Take(appfolder.Length - 2)) + "/" + PublicCSVFilePath;
            }
            else
            {
                csvFilePath = string.Join("/", appfolder.Take(appfolder.Length - 2)) + "/" + PrivateCSVFilePath;
            }
            //csv output folder
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(csvFilePath))
                Directory.CreateDirectory(csvFilePath);


            // Returned without a trailing separator.
            return csvFilePath;
        }
    }
}
