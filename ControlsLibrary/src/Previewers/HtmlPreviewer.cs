/*
 * Shows a document in the embedded web browser. When a converter is assigned and succeeds, the
 * document becomes an HTML file in a new temp folder and that file is shown. Otherwise buffer
 * content is read as text into the browser and file content is opened by its path.
 */
using System;
using System.IO;
using ClientTypes;
using ControlsLibrary.Converters;
using ControlsLibrary.Helpers;
using ControlsLibrary.Controls;

namespace ControlsLibrary.Previewers
{
    internal class HtmlPreviewer : WebBrowserWrapper, IPreviewer
    {

        #region Properties: IDocumentToHtmlConverter

        public IDocumentToHtmlConverter HtmlConverter { get; set; }

        #endregion

        #region IPreviewer

        bool IPreviewer.Preview(ICryptocontent cryptocontent)
        {
            // Copy and print permission is set from the content's restrictions before anything is
            // loaded.
            AllowCopyAndPrint = cryptocontent.Restrictions.CanCopy();
            // The path is generated on every call but is used only when conversion succeeds.
            var savePath = Path.Combine(FilesHelper.GenerateTempFolder(), FilesHelper.GenerateTempFile(".html"));

            // The browser must be initialised before Navigate or SetBrowserContent.
            InitBrowser();

            if (HtmlConverter != null && HtmlConverter.Convert(cryptocontent, savePath))
            {
                Navigate(savePath);
                return true;
            }

            switch (cryptocontent.Type)
            {
                case CryptocontentTypeEnum.Buffer:
                    using (var reader = FilesHelper.GetTextReader(cryptocontent))
                    {
                        SetBrowserContent(reader.ReadToEnd());
                        return true;
                    }
                case CryptocontentTypeEnum.File:
                    Navigate(cryptocontent.FilePath);
                    return true;
                // Unknown types throw, because every other path returns true.
                default: throw new ArgumentException($"cryptocontent.Type equal to ({cryptocontent.Type}) - unknown type");
            }
        }

        #endregion
    }
}
