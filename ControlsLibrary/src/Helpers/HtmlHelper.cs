/*
 * Pulls one attribute value out of an HTML fragment with case-insensitive regular expressions,
 * either from an anchor element or from any named tag, and derives the name of the folder that
 * sits beside a saved HTML page. Each lookup uses only the first match and returns null for null
 * or empty input or when nothing matches.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace ControlsLibrary.Helpers
{
    internal static class HtmlHelper
    {
        #region Const fields

        /// <summary>
        /// {0} becomes the attribute name; the value is captured without its quotes, and the lazy
        /// .*? stops at the first closing tag; without Singleline the dot skips line breaks, so
        /// anchor text spanning lines does not match.
        /// </summary>
        private const string PTRN_A_ATTRIBUTE      = @"<a\b[^>]*{0}=[""|']?(?<attrValue>[^""|']*)[""|']?[^>]*>.*?<\/a>";
        /// <summary>
        /// The three alternatives all capture into the same attrValue group, so one group read
        /// covers double-quoted, single-quoted and unquoted values; {0} is the attribute and {1}
        /// the tag name.
        /// </summary>
        private const string PTRN_TAG_ATTRIBUTE    = @"<{1}\b[^>]*{0}=(?:""(?<attrValue>[^""]*)""|'(?<attrValue>[^']*)'|(?<attrValue>[^""|'| ]*))[^>]*>";

        #endregion

        #region Static methods

        internal static string GetATagsAttribute(string linkOuterText, string attrName)
        {
            if (string.IsNullOrEmpty(linkOuterText))
                return null;

            var match = Regex.Match(linkOuterText, string.Format(PTRN_A_ATTRIBUTE, attrName), RegexOptions.IgnoreCase);
            return match.Success ? match.Groups["attrValue"].Value : null;
        }
        internal static string GetTagAttributeValue(string linkOuterText, string tagName, string attrName)
        {
            if (string.IsNullOrEmpty(linkOuterText))
                return null;

            var match = Regex.Match(linkOuterText, string.Format(PTRN_TAG_ATTRIBUTE, attrName, tagName), RegexOptions.IgnoreCase);
            return match.Success ? match.Groups["attrValue"].Value : null;
        }
        internal static string GetFilesFolderName(string hmtlFilePath)
        {
            // Only a name is produced, with no directory: a path ending in page.html yields
            // page_files.
            return Path.GetFileNameWithoutExtension(hmtlFilePath) + "_files";
        }

        #endregion
    }
}
