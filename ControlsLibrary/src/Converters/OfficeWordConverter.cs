/*
 * Converts a document to HTML through Word automation: Convert stores the source and destination,
 * then runs the conversion. Content held in memory is first written to a temp file. Word is
 * started hidden with alerts off, opens the file read-only and saves it as HTML. The finally block
 * closes and releases the document, the document collection and the application in that order,
 * then deletes any temp file. Failures surface as exceptions, since the method only ever returns
 * true.
 */
using System.IO;
using Microsoft.Office.Interop.Word;
using ClientTypes;
using ControlsLibrary.Helpers;

namespace ControlsLibrary.Converters
{
    partial class OfficeWordConverter : IDocumentToHtmlConverter
    {
        /// <summary>
        /// These fields carry Convert's arguments over to RunConvertion.
        /// </summary>
        ICryptocontent source;
        string dstFilePath;

        bool IDocumentToHtmlConverter.Convert(ICryptocontent src, string dstHtmlPath)
        {
            source = src;
            dstFilePath = dstHtmlPath;
            return RunConvertion();
        }

        private bool RunConvertion()
        {
            Microsoft.Office.Interop.Word.Application application = null;
            Documents documents = null;
            Document document = null;
            // Set only when this method created a temp file, so the caller's own file is never
            // deleted.
            bool isServed = false;
            // Typed as object because Documents.Open takes this argument by ref object.
            object actualFilePath = null;
            object falseObj = false;

            try
            {
                if (source.Type == CryptocontentTypeEnum.File)
                    actualFilePath = source.FilePath;
                else
                {
                    actualFilePath = FilesHelper.GenerateTempFilePath();
                    File.WriteAllBytes((string)actualFilePath, source.Content);
                    isServed = true;
                }

                application = new ApplicationClass() { DisplayAlerts = WdAlertLevel.wdAlertsNone, Visible = false };
                documents = application.Documents;

                document = documents.Open(ref actualFilePath, ConfirmConversions: false, ReadOnly: true, AddToRecentFiles: false);
                document.SaveAs(dstFilePath, WdSaveFormat.wdFormatHTML);

                return true;
            }
            finally
            {
                if (document != null)
                {
                    // Closes without saving before releasing the COM reference.
                    document.Close(SaveChanges: ref falseObj);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(document);
                }

                if (documents != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(documents);
                }

                if (application != null)
                {
                    // Quits the hidden Word instance started above before its reference is
                    // released.
                    application.Quit(SaveChanges: ref falseObj);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
                }

                if (isServed && FilesHelper.FileExistsFast((string)actualFilePath))
                    File.Delete((string)actualFilePath);
            }
        }
    }
}
