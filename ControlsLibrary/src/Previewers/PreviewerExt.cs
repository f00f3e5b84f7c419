/*
 * Maps a document type to a new converter or previewer instance, created by reflection from two
 * lookup tables. Every call creates a fresh instance, and unmapped types give null. RichText
 * shares the Word converter.
 */
using System;
using System.Collections.Generic;
using ClientTypes;
using ControlsLibrary.Converters;

namespace ControlsLibrary.Previewers
{
    internal static class PreviewerExt
    {
        #region Fields

        /// <summary>
        /// Types in this table are turned into HTML by a converter rather than shown by a previewer
        /// of their own.
        /// </summary>
        private static readonly Dictionary<DocumentTypeEnum, Type> DocumentConverters = new Dictionary<DocumentTypeEnum, Type>
        {
            { DocumentTypeEnum.OfficeExcel,       typeof(OfficeExcelConverter) },
            { DocumentTypeEnum.RichText,          typeof(OfficeWordConverter) },
            { DocumentTypeEnum.OfficeWord,        typeof(OfficeWordConverter) },
            { DocumentTypeEnum.OfficePowerPoint,  typeof(OfficePowerPointConverter) }
        };
        private static readonly Dictionary<DocumentTypeEnum, Type> DocumentPreviewers = new Dictionary<DocumentTypeEnum, Type>
        {
            { DocumentTypeEnum.PalinText, typeof(TextPreviewer) },
            { DocumentTypeEnum.Picture,   typeof(PicturePreviewer) },
        };

        #endregion

        #region Static methods: Public

        public static IDocumentToHtmlConverter GetConverter(DocumentTypeEnum documentType)
        {
            Type result;
            if (DocumentConverters.TryGetValue(documentType, out result))
                return Activator.CreateInstance(result) as IDocumentToHtmlConverter;
            return null;
        }

        #endregion

        #region Static methods: Internal

        internal static IPreviewer GetPreviewer(DocumentTypeEnum type)
        {
            Type result;
            if (DocumentPreviewers.TryGetValue(type, out result))
                return Activator.CreateInstance(result) as IPreviewer;

            return null;
        }

        #endregion
    }
}
