/*
 * Describes one message resource, such as a body part or an attachment, for XML serialization:
 * public properties go into the XML, and members marked XmlIgnore hold runtime state only. A
 * resource's bytes live either in the in-memory Content buffer or in the file at FileName.
 * Cryptocontent wraps whichever of the two exists, and setting it copies the buffer or path back
 * and updates State and IsRecalled. GetKey builds keys of the form hash|index|link, ParseIndex
 * reads the index back, and FindResource uses both to pick one resource from a collection.
 * CreateTempFile and RequestSaveToFile write the content to disk, and EmailHeaders carries header
 * fields with the date stored as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Outlook2016AddIn.Controls;
using ClientTypes;
using ControlsLibrary;
using System.Xml.Serialization;
using ControlsLibrary.Helpers;
using ControlsLibrary.Controls;
using System.IO;
using System.Globalization;


namespace Outlook2016AddIn.Utils
{
    public class RdResource
    {
        private const char DELIM_SYM = '|';
        private const int INVALID_VALUE = -1;

        private ICryptocontent cryptocontent;
  

        /// <summary>
        /// Returns the text between the last two '|' characters as an integer. For example,
        /// "123|2|abc" yields 2. A key with fewer than two delimiters, or with a non-numeric middle
        /// part, yields null.
        /// </summary>
        public static int? ParseIndex(string key)
        {
            // hash|index|link => index
            int indxPosition = key.LastIndexOf(DELIM_SYM);

            if (indxPosition >= 0)
            {
                // Searches backwards from just before the last delimiter, so this finds the
                // delimiter that opens the index part.
                int startPosition = key.LastIndexOf(DELIM_SYM, indxPosition - 1);

                int index;

                if ((startPosition >= 0) && int.TryParse(key.Substring(startPosition + 1, indxPosition - startPosition - 1), out index))
                {
                    return index;
                }
            }

            return null;
        }

        /// <summary>
        /// Stays at -1 (INVALID_VALUE) until a real position is assigned; FindResource treats the
        /// index parsed from a key as 1-based.
        /// </summary>
        public int Index { get; set; } = INVALID_VALUE;

       

        [XmlIgnore]
        internal int UploadRequestId { get; set; } = INVALID_VALUE;


        public AppVersion Version { get; set; }

        public AppTypeEnum? AppType { get; set; }

        public ResourceTypeEnum Type { get; set; }

        public EmailHeaders EmailHeaders { get; set; }


        public string DisplayText { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The link is written as a plain string element. GetKey relies on the same conversion to
        /// string through its cast.
        /// </summary>
        [XmlElement(typeof(string))]
        public StealthLink Link { get; set; }

        public string Base64 { get; set; }

        public long Size { get; set; }



        [XmlIgnore]
        internal ResourceStatusEnum State { get; set; }

        [XmlIgnore]
        internal bool IsRecalled { get; set; }

        [XmlIgnore]
        internal double ProcessingRate { get; set; }

        [XmlIgnore]
        internal IResult Error { get; set; }

        [XmlIgnore]
        internal ICryptocontent Cryptocontent
        {
            // Built lazily on first read. A non-null Content buffer wins over the file; if neither
            // exists the result is null, and the next read tries again.
            get
            {
                if (cryptocontent == null)
                {
                    if (Content != null)
                    {
                        cryptocontent = TypesExt.CreateCryptocontent(Content);
                    }
                    else if (FilesHelper.FileExistsFast(FileName))
                    {
                        cryptocontent = TypesExt.CreateCryptocontent(FileName);
                    }
                }

                return cryptocontent;
            }
            set
            {
                cryptocontent = value;

                // Other content types leave both Content and FileName unchanged.
                switch (cryptocontent.Type)
                {
                    case CryptocontentTypeEnum.Buffer:
                        Content = cryptocontent.Content; 

                        break;

                    case CryptocontentTypeEnum.File:
                        FileName = cryptocontent.FilePath;
                        break;
                }

                IsRecalled = cryptocontent.RecalledDate != null;
                // A resource with neither a buffer nor an existing file is marked rseStored;
                // otherwise it is rseActual.
                State = Content == null && !FilesHelper.FileExistsFast(FileName) ? ResourceStatusEnum.rseStored : ResourceStatusEnum.rseActual;
            }
        }

        [XmlIgnore]
        internal byte[] Content { get; set; }

        [XmlIgnore]
        internal bool IsHidden => Type == ResourceTypeEnum.rrteHiddenContent;

        [XmlIgnore]
        internal bool IsEmbedded => Type == ResourceTypeEnum.rrteAttachmentEmbedded;

        [XmlIgnore]
        internal bool IsBody => ResourceExt.CheckIsBody(this);

        /// <summary>
        /// Anything that is not one of the three body types (hidden, plain, HTML) counts as an
        /// attachment, embedded ones included.
        /// </summary>
        [XmlIgnore]
        internal bool IsAttachment => !IsBody;


        public string GetKey()
        {
            // The key is the display-text hash, the index and the link, joined by '|'. ParseIndex
            // and FindResource take this layout apart.
            return DisplayText.GetHashCode().ToString() + DELIM_SYM + Index + DELIM_SYM + (string)Link;
        }

        public string CreateTempFile(string tmpPath = null)
        {
                string fileName = string.Empty;
                string fExt = string.Empty;

                if (tmpPath == null)
                {
                    tmpPath = FilesHelper.GetTempPath();
                }

                // With no file name, both the extension and the name come from DisplayText. The
                // extension is read only from the text before the first '@', but the name uses the
                // whole sanitized text.
                if (string.IsNullOrEmpty(FileName))
                {
                    int indxDog = DisplayText.IndexOf('@');

                    if (indxDog >= 0)
                    {
                        fExt = Path.GetExtension(DisplayText.Substring(0, indxDog)); 
                    }
                    else
                    {
                        fExt = Path.GetExtension(DisplayText);
                    }

                    fileName = Path.GetFileName(FilesHelper.GetFileSafety(DisplayText, '_'));
                }
                else
                {
                    fExt = Path.GetExtension(FileName);
                    fileName = FilesHelper.GetFileSafety(Path.GetFileName(FileName), '_');
                }

                // Names with no extension get ".msg". For example, a DisplayText of "Notes" with
                // no FileName produces a sanitized "Notes" plus ".msg".
                if (string.IsNullOrEmpty(fExt))
                {
                    fileName += ".msg";
                }

                tmpPath = Path.Combine(tmpPath, fileName);

                // Writes the in-memory buffer only; a resource whose bytes exist only as a file is
                // not copied here.
                File.WriteAllBytes(tmpPath, Content);

                return tmpPath;
    

            
        }

        /// <summary>
        /// Compares only the hash built by GetPartialHashCode, so Link, State and Content play no
        /// part. A null argument gives false.
        /// </summary>
        public bool PartialEquals(RdResource cmp)
        {
            return cmp != null
                && GetPartialHashCode() == cmp.GetPartialHashCode();
        }

        public override string ToString()
        {
            // This diagnostic text starts with the index, unlike GetKey, so it cannot be used as a
            // lookup key.
            return $"{Index}{DELIM_SYM}{Type}{DELIM_SYM}{DisplayText.GetHashCode()}{DELIM_SYM}{State}{DELIM_SYM}{Link}{DELIM_SYM}{Size}";
        }

        private int GetPartialHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(Index.ToString() + DELIM_SYM);
            sb.Append(DisplayText + DELIM_SYM);
            sb.Append(FileName + DELIM_SYM);
            sb.Append(Size.ToString() + DELIM_SYM);
            sb.Append(Type.ToString() + DELIM_SYM);

            // Base64 joins the hash input only when it is set, so a null value and an absent value
            // hash the same.
            if (Base64 != null)
            {
                sb.Append(Base64 + DELIM_SYM);
            }

            return sb.ToString().GetHashCode();
        }
    }

    public class EmailHeaders
    {
        public string Subject { get; set; }

        [XmlIgnore]
        public DateTime Date { get; set; }

        [XmlElement("Date")]
        public string DateAsLong
        {
            // Whatever the getter writes is read back by the setter, through whichever parse
            // branch accepts it.
            get { return Date.ToUtcDateTime().ToString(); }
            set
            {
                DateTime tmpDT;
                UInt64 tmpValue;

                // Plain unsigned numbers are converted by AsDateTime. Other text is parsed in the
                // current culture and treated as UTC when it has no zone. Anything unparsable
                // becomes DateTime.MinValue.
                if (UInt64.TryParse(value, out tmpValue))
                {
                    Date = tmpValue.AsDateTime();
                }
                else if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out tmpDT))
                {
                    Date = tmpDT;
                }
                else
                {
                    Date = DateTime.MinValue;
                }
            }
        }

        public string From { get; set; }

        public string[] To { get; set; }

        public string[] Cc { get; set; }

        public string[] Bcc { get; set; }
    }

    internal static class ResourceExt
    {
        /// <summary>
        /// Unlike CreateTempFile, this adds no ".msg" fallback and does not strip directories from
        /// DisplayText.
        /// </summary>
        private static string GetFileName(this RdResource resource)
        {
            string fileName;

            if (!string.IsNullOrEmpty(resource.FileName))
            {
                fileName = FilesHelper.GetFileSafety(Path.GetFileName(resource.FileName), '_');
            }
            else
            {
                fileName = FilesHelper.GetFileSafety(resource.DisplayText, '_');
            }

            return fileName;
        }

        public static bool RequestSaveToFile(this RdResource resource, out string filePath)
        {
            filePath = null;

            // The target sits in a freshly generated temp folder, and the user is asked to confirm
            // it in a dialog sized by the add-in's scale factor.
            string fileName = Path.Combine(FilesHelper.GenerateTempFolder(), resource.GetFileName());

            if (FilesHelper.ShowRequest(fileName, CommonTypes.Middle(Globals.ThisAddIn.ScaleFactor)))
            {
                if (resource.Content != null)
                {
                    File.WriteAllBytes(fileName, resource.Content);
                }
                else if (FilesHelper.FileExistsFast(resource.FileName))
                {
                    File.Copy(resource.FileName, fileName);
                }
                else
                {
                    // Confirmed saves with no buffer and no existing source file end in an
                    // exception rather than a false result.
                    throw new Exception(string.Format("Resource ({0}) content not found", resource.Link));
                }

                filePath = fileName;
                return true;
            }

            // When the user declines, filePath stays null.
            return false;
        }

        /// <summary>
        /// A key built by GetKey is matched by its hash part; any other key is hashed here. Either
        /// is compared by prefix with each resource key.
        /// </summary>
        public static RdResource FindResource(this IEnumerable<RdResource> resources, string key)
        {
            // A key holding a parsable index contributes only its text before the first '|'. Any
            // other key is hashed as a whole, so a plain display text can be looked up.
            string keyHash = RdResource.ParseIndex(key) != null ? key.Substring(0, key.IndexOf('|')) : key.GetHashCode().ToString();

            RdResource[] foundDataAssests = resources.Where(r =>
            {
                string aKey = r.GetKey();

                // The prefix test runs in whichever direction suits the lengths, so a bare hash
                // matches the full resource key that starts with it.
                return aKey.Length > keyHash.Length ? aKey.StartsWith(keyHash) : keyHash.StartsWith(aKey);
            }).ToArray();

            int findedIndex = RdResource.ParseIndex(key) ?? 0;

            // The parsed index picks the Nth match, counting from 1. For example, key "555|2|x"
            // with two matching resources returns the second one. An index of 0, no index, or one
            // past the number of matches falls back to the first match, and no match at all
            // returns null.
            RdResource foundDa = findedIndex > 0 && findedIndex <= foundDataAssests.Length
                                ? foundDataAssests[findedIndex - 1]
                                : null;

            if (foundDa == null)
            {
                foundDa = foundDataAssests.FirstOrDefault();
            }

            return foundDa;
        }


        internal static bool CheckIsEmbedded(this RdResource resource)
        {
            if (resource.Type == ResourceTypeEnum.rrteAttachmentEmbedded)
            {
                return true;
            }
            else return false;
        }

        internal static bool CheckIsBody(this RdResource resource)
        {
            if ((resource.Type == ResourceTypeEnum.rrteHiddenContent) ||
                (resource.Type == ResourceTypeEnum.rrteBodyPlain) || (resource.Type == ResourceTypeEnum.rrteBodyHtml))
            {
                return true;
            }
            else return false;
        }
    }
}
