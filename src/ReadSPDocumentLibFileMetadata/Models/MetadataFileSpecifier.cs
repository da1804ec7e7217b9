using System.Linq;
namespace ReadSPDocumentLibFileMetadata.Models
{
    /// <summary>
    /// Plain data holder with no validation. Every property is a nullable string that defaults to
    /// null until assigned, so readers must handle unset fields.
    /// </summary>
    public class MetadataFileSpecifier
    {
        /// <summary>
        /// Title is kept separately from Description. Nothing here enforces that either one is
        /// unique or non-empty.
        /// </summary>
        public string Title { get; set; }

        //The SPDocument Library Item that references the file
        public string FileGUID__c { get; set; }

        //Accessspecifiers are as shown here:
        //Select any of the "Specifiers" shown here based on requirement

        //Resources and information on specifier naming, use etc.,
        //https://support.microsoft.com/en-us/office/plan-which-column-type-to-use-a4df06cc-a27e-455b-82ae-66936a10abb3
        //https://support.microsoft.com/en-us/office/plan-which-column-type-to-use-a4df06cc-a27e-455b-82ae-66936a10abb3#bkmk_hyperlink

        //This specifier corresponds to the Description field value from SPDocument Library Item that references the file
        public string Description { get; set; }

        //This specifier corresponds to the value that defines Access specifier to the file from SPDocument Library Item that references the file
        public string GNT__Classification__c { get; set; }

        //This specifier corresponds to the Private ViewURL that defines Access specifier - Private value inthe Description field value from SPDocument Library Item that references the file
        public string PrivateViewURL__c { get; set; }

        //This specifier corresponds to the Public ViewURL that defines Access specifier - Public value inthe Description field value from SPDocument Library Item that references the file
        public string PublicViewURL__c { get; set; }

        //This specifier corresponds to the Private DownloadURL that defines Access specifier - Private value inthe Description field value from SPDocument Library Item that references the file
        public string PrivateDownloadURL__c { get; set; }

        //This specifier corresponds to the Public DownloadURL that defines Access specifier - Public value inthe Description field value from SPDocument Library Item that references the file
        public string PublicDownloadURL__c { get; set; }

        //This specifier corresponds to the Parent row in S-Files that references the file from SPDocument Library Item
        public string LinkedEntity { get; set; }

        /// <summary>
        /// Contenturl is independent of the four view and download links. Nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public string Contenturl { get; set; }

        /// <summary>
        /// The all-caps name is used as it stands. Renaming it changes any name-based mapping of
        /// this property.
        /// </summary>
        public string SHAREPOINTVIEWURL__C { get; set; }
    }

    /// <summary>
    /// Without explicit values, Public is 0 and Private is 1. Reordering the members changes any
    /// stored or compared numbers.
    /// </summary>
    public enum accessSpecifierValue { Public, Private }
}
