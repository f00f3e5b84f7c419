/*
 * Enumerates document kinds, each tagged with a Description attribute that holds a human-readable
 * label.
 */
using System.ComponentModel;

namespace ControlsLibrary.Previewers
{
    public enum DocumentTypeEnum
    {
        /// <summary>
        /// Unknown is pinned to zero, the enum default, and the later members take consecutive
        /// values 1 through 8 in declaration order, so reordering them changes their numbers.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0x0,

        [Description("Picture")]
        Picture,

        [Description("Plain text")]
        PalinText,
        
        [Description("Rich text format")]
        RichText,

        [Description("Hyper text format")]
        HTML,

        [Description("Portable text format")]
        PDF,        

        [Description("Word document")]
        OfficeWord,
        
        [Description("Excel document")]
        OfficeExcel,
        
        [Description("PowerPoint document")]
        OfficePowerPoint  
    }
}
