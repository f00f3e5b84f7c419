/*
 * Turns file extensions into small or large icon bitmaps, reads the screen DPI, builds per-user
 * data and temp folders, reads or saves cryptocontent, shrinks pictures to a byte limit by
 * re-encoding them as JPEG, and maps extensions to document types. The public IconFromExtension
 * first tries the registry's DefaultIcon entry through ExtractIconEx. When that yields nothing, it
 * asks the shell for the icon of a freshly created empty temp file with that extension. Both
 * routes fill one dictionary cache under one lock, so each bitmap is built once per key and size
 * and then reused. When a native entry point or library is missing, the DPI helpers fall back to
 * GDI+ and FileExistsFast falls back to File.Exists.
 */
using ClientTypes;
using ControlsLibrary.Forms;
using ControlsLibrary.Previewers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ControlsLibrary.Helpers
{
    /// <summary>
    /// Holds no instance state; the only shared mutable state is the icon cache and the lazily
    /// built set of picture extensions.
    /// </summary>
    public static class FilesHelper
    {
        #region Win api
        /// <summary>
        /// Mirrors the record that SHGetFileInfo fills; the field order and the fixed 260 and 80
        /// character buffers must match, so that Marshal.SizeOf gives the size the shell call
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            /// <summary>
            /// The bool argument is ignored; calling this constructor sets hIcon to zero and the
            /// strings to empty before the struct is passed by ref.
            /// </summary>
            public SHFILEINFO(bool b)
            {
                hIcon = IntPtr.Zero;
                iIcon = IntPtr.Zero;
                dwAttributes = 0;
                szDisplayName = "";
                szTypeName = "";
            }
        }

        /// <summary>
        /// Bit flags combined for SHGetFileInfo; LARGEICON is zero, so ORing it in adds no bit and
        /// the large size is simply the absence of SMALLICON.
        /// </summary>
        [Flags]
        private enum SHGFI : uint
        {
            SHGFI_LARGEICON = 0x000000000,

            SHGFI_SMALLICON = 0x000000001,

            SHGFI_USEFILEATTRIBUTES = 0x000000010,

            SHGFI_ICON = 0x000000100,

            SHGFI_DISPLAYNAME = 0x000000200,

            SHGFI_TYPENAME = 0x000000400,

            SHGFI_ATTRIBUTES = 0x000000800,
        }

        /// <summary>
        /// With SHGFI_USEFILEATTRIBUTES the shell answers from the passed name and attributes
        /// rather than from the file itself.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            SHGFI uFlags);

        [DllImport("User32.dll")]
        private static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Fills the large and small handle arrays with up to nIcons icons, starting at nIconIndex,
        /// and returns how many it extracted; every handle it returns has to be released with
        /// DestroyIcon.
        /// </summary>
        [DllImport("Shell32", CharSet = CharSet.Auto)]
        private static extern int ExtractIconEx(
            [MarshalAs(UnmanagedType.LPTStr)]
                string lpszFile,
            int nIconIndex,
            IntPtr[] phIconLarge,
            IntPtr[] phIconSmall,
            int nIcons);

        private const int MAX_PATH = 260, MAX_TYPE = 80;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex);

        /// <summary>
        /// Index values for GetDeviceCaps; only the two LOGPIXELS entries are queried in this
        /// class.
        /// </summary>
        private enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
            HORZSIZE = 4,
            VERTSIZE = 6,
            DESKTOPVERTRES = 117,
            DESKTOPHORZRES = 118
        }

        private const double MM_PER_IN = 25.4;
        /// <summary>
        /// Baseline logical DPI, so a screen at 144 DPI gives a scaling factor of 1.5 in
        /// CalcScalingFactor.
        /// </summary>
        private const int DPI_PER_IN = 96;

        /// <summary>
        /// Takes the path in a StringBuilder; FileExistsFast wraps every call to it.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PathFileExists(StringBuilder path);

        #endregion

        /// <summary>
        /// Union of the invalid path and file-name characters, so a character barred only in file
        /// names, such as a slash, is also replaced by GetFileSafety and GetExtSafety.
        /// </summary>
        private static readonly char[] InvalidChars =
                System.IO.Path.GetInvalidPathChars()
                    .Concat(System.IO.Path.GetInvalidFileNameChars())
                    .Concat(new char[]{ })
                    .ToArray();

        /// <summary>
        /// One cache entry per key; the two bitmaps are filled independently, so an entry may hold
        /// a small bitmap while its large one is still null.
        /// </summary>
        private struct FileTypeIconInfo
        {
            public string TypeName;
            public Bitmap SmallIcon;
            public Bitmap LargeIcon;
        }

        /// <summary>
        /// The registry route keys entries by the extension with a dot added if missing. The
        /// dummy-file route keys them by the lowered string it receives, which from
        /// IconFromExtension is "1" plus the extension, so the two routes keep separate entries.
        /// </summary>
        private static readonly Dictionary<string, FileTypeIconInfo> frequentlyTypes = new Dictionary<string, FileTypeIconInfo>();

        private static readonly object lockFrequentlyTypes = new object();

        /// <summary>
        /// Chooses which output array of ExtractIconEx the private IconFromExtension passes as
        /// hIcons.
        /// </summary>
        enum SystemIconSize { Large = 0, Small = 1 }

        /// <summary>
        /// The extension key's default value under HKEY_CLASSES_ROOT names a second key, and that
        /// key's DefaultIcon default value holds "path,index". The method returns null when any key
        /// is missing or the icon file does not exist.
        /// </summary>
        private static Icon IconFromExtension(string extension, SystemIconSize size)
        {
            var key = Registry.ClassesRoot;
            var subKey = key.OpenSubKey(extension);
            if (subKey == null)
            {
                return null;
            }
            var ss = subKey.GetValueNames();
            var subKey2 = key.OpenSubKey((subKey.GetValue("") ?? string.Empty).ToString());
            if (subKey2 == null)
            {
                return null;
            }
            var subKey3 = subKey2.OpenSubKey("DefaultIcon");
            if (subKey3 == null)
            {
                return null;
            }
            // A value of "C:\x\app.exe" with no comma becomes { "C:\x\app.exe", "0" }, and
            // "C:\x\app.exe," has its empty index replaced by "0". Convert.ToInt16 below throws on
            // an index that is not numeric or is outside the short range, and the public
            // IconFromExtension turns that exception into null.
            var parts = subKey3.GetValue("").ToString().Split(',');
            if (parts == null || parts.Length < 1 || !FileExistsFast(parts[0]))
            {
                return null;
            }
            else
            {
                if (parts.Length < 2)
                {
                    parts = new string[] { parts[0], "0" };
                }
                if (string.IsNullOrEmpty(parts[1]))
                {
                    parts[1] = "0";
                }
            }
            var readIconCount = 0;
            // Create an array to receive the Icon pointers.
            IntPtr[] hIcons = new IntPtr[] { IntPtr.Zero };
            // hIcons always receives the requested size: for Large it is passed as the large
            // array, and for Small as the small array. hIcons2 takes the other size and is only
            // freed.
            IntPtr[] hIcons2 = new IntPtr[] { IntPtr.Zero };
            try
            {
                // Read the icon from the executable
                if (size == SystemIconSize.Large)
                {
                    readIconCount = ExtractIconEx(parts[0], System.Convert.ToInt16(parts[1]), hIcons, hIcons2, 1);
                }
                else
                {
                    readIconCount = ExtractIconEx(parts[0], System.Convert.ToInt16(parts[1]), hIcons2, hIcons, 1);
                }
                // Clone gives an Icon that stays usable after the finally block destroys the
                // native handles it came from.
                if (readIconCount > 0 && hIcons[0] != IntPtr.Zero)
                {
                    // Get the first Icon
                    return (Icon)System.Drawing.Icon.FromHandle(hIcons[0]).Clone();
                }
                return null;
            }
            finally
            {
                // Clean up native icon to prevent resource leak
                foreach (var hIcon in hIcons)
                {
                    if (hIcon != IntPtr.Zero)
                    {
                        DestroyIcon(hIcon);
                    }
                }
                foreach (var hIcon in hIcons2)
                {
                    if (hIcon != IntPtr.Zero)
                    {
                        DestroyIcon(hIcon);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a missing leading dot, so "pdf" and ".pdf" share one entry, but the key is
        /// case-sensitive, so ".PDF" has its own entry. A failed lookup returns null and caches no
        /// bitmap, so the next call for that size tries the registry again.
        /// </summary>
        private static System.Drawing.Bitmap GetIconFromExtension(string fileExt, bool largeIcon = false)
        {
            if (string.IsNullOrWhiteSpace(fileExt))
            {
                return null;
            }
            if (fileExt[0] != '.')
            {
                fileExt = "." + fileExt;
            }
            // One lock covers the check, the registry lookup and the update, so two threads asking
            // for the same missing extension cannot both reach Add, which throws on a duplicate
            // key.
            lock (lockFrequentlyTypes)
            {
                if (!frequentlyTypes.ContainsKey(fileExt))
                {
                    // New entries start with both bitmaps null; the two blocks below fill only the
                    // size that was asked for.
                    frequentlyTypes.Add(fileExt, new FileTypeIconInfo() { TypeName = fileExt });
                }
                if (largeIcon && frequentlyTypes[fileExt].LargeIcon == null)
                {
                    var scr = IconFromExtension(fileExt, SystemIconSize.Large);
                    if (scr == null)
                    {
                        return null;
                    }
                    // FileTypeIconInfo is a struct and the indexer returns a copy, so setting
                    // LargeIcon in place would not compile; the whole entry is rebuilt and stored
                    // back.
                    var tmp = frequentlyTypes[fileExt];
                    frequentlyTypes[fileExt] =
                            new FileTypeIconInfo()
                            {
                                TypeName = tmp.TypeName,
                                SmallIcon = tmp.SmallIcon,
                                LargeIcon = scr.ToBitmap()
                            };
                }
                if (!largeIcon && frequentlyTypes[fileExt].SmallIcon == null)
                {
                    var scr = IconFromExtension(fileExt, SystemIconSize.Small);
                    if (scr == null)
                    {
                        return null;
                    }
                    var tmp = frequentlyTypes[fileExt];
                    frequentlyTypes[fileExt] =
                            new FileTypeIconInfo()
                            {
                                TypeName = tmp.TypeName,
                                SmallIcon = scr.ToBitmap(),
                                LargeIcon = tmp.LargeIcon
                            };
                }
                // The read stays inside the lock, since another extension's entry may be added
                // to the cache at the same time.
                return largeIcon ? frequentlyTypes[fileExt].LargeIcon : frequentlyTypes[fileExt].SmallIcon;
            }
        }

        /// <summary>
        /// Asks the shell for the icon it would show for the named file, passing attribute value
        /// 256 with SHGFI_USEFILEATTRIBUTES, and copies the handle into a managed Icon before the
        /// finally block destroys it.
        /// </summary>
        private static Icon GetSystemIcon(string sFilename, bool largeIcon)
        {
            var shinfo = new SHFILEINFO(true);
            try
            {
                var sizeShinfo = Marshal.SizeOf(shinfo);
                SHGFI flags = largeIcon ? (SHGFI.SHGFI_LARGEICON | SHGFI.SHGFI_USEFILEATTRIBUTES | SHGFI.SHGFI_ICON) : (SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_USEFILEATTRIBUTES | SHGFI.SHGFI_ICON);
                SHGetFileInfo(sFilename, 256, ref shinfo, (uint)sizeShinfo, flags);
                return Icon.FromHandle(shinfo.hIcon).Clone() as Icon;
            }
            finally
            {
                DestroyIcon(shinfo.hIcon);
            }
        }

        /// <summary>
        /// Lowers the key, creates an empty temp file ending in it only when the requested bitmap
        /// is missing, and has GetSystemIcon read that file's icon. The finally block then deletes
        /// the file, whether or not the lookup threw. Exceptions propagate to the public
        /// IconFromExtension, which returns null.
        /// </summary>
        private static System.Drawing.Bitmap GetIconFromDummyFile(string fileExt, bool largeIcon = false)
        {
            var dummyFileName = string.Empty;
            try
            {
                fileExt = fileExt.ToLower();
                lock (lockFrequentlyTypes)
                {
                    if (!frequentlyTypes.ContainsKey(fileExt))
                    {
                        frequentlyTypes.Add(fileExt, new FileTypeIconInfo() { TypeName = fileExt });
                    }
                    if (largeIcon && frequentlyTypes[fileExt].LargeIcon == null)
                    {
                        // From IconFromExtension the key is "1" plus the extension, so for ".pdf"
                        // a temp name such as tmpAB12.tmp becomes tmpAB121.pdf.
                        dummyFileName = CreateDummyFileType(fileExt);
                        var scr = GetSystemIcon(dummyFileName, true);
                        var tmp = frequentlyTypes[fileExt];
                        frequentlyTypes[fileExt] =
                                new FileTypeIconInfo()
                                {
                                    TypeName = tmp.TypeName,
                                    SmallIcon = tmp.SmallIcon,
                                    LargeIcon = scr.ToBitmap()
                                };
                    }
                    if (!largeIcon && frequentlyTypes[fileExt].SmallIcon == null)
                    {
                        dummyFileName = CreateDummyFileType(fileExt);
                        var scr = GetSystemIcon(dummyFileName, false);
                        var tmp = frequentlyTypes[fileExt];
                        frequentlyTypes[fileExt] =
                                new FileTypeIconInfo()
                                {
                                    TypeName = tmp.TypeName,
                                    SmallIcon = scr.ToBitmap(),
                                    LargeIcon = tmp.LargeIcon
                                };
                    }
                }
                return largeIcon ? frequentlyTypes[fileExt].LargeIcon : frequentlyTypes[fileExt].SmallIcon;
            }
            finally
            {
                // dummyFileName is still empty when the requested bitmap was already cached, and
                // then no file is touched.
                if (dummyFileName != string.Empty && FilesHelper.FileExistsFast(dummyFileName))
                {
                    System.IO.File.Delete(dummyFileName);
                }
            }
        }

        /// <summary>
        /// Takes a unique name from Path.GetTempFileName, swaps its ".tmp" for the given key, and
        /// creates that file empty. FileMode.CreateNew throws if a file with the new name already
        /// exists.
        /// </summary>
        private static string CreateDummyFileType(string fileExt)
        {
            var fileName = System.IO.Path.GetTempFileName().Replace(".tmp", fileExt);
            // workaround -> file must exists
            using (new System.IO.FileStream(fileName, System.IO.FileMode.CreateNew)) { /* do nothing */  }
            return fileName;
        }

        /// <summary>
        /// Divides the screen's logical DPI by 96 on each axis, e.g. 120 DPI gives 1.25. GetDC with
        /// a zero window returns the screen's device context, and the finally block releases it
        /// only if it was obtained.
        /// </summary>
        public static System.Drawing.PointF CalcScalingFactor()
        {
            IntPtr hScreen = IntPtr.Zero;
            try
            {
                hScreen = GetDC(IntPtr.Zero);
                var dpiX = (double)GetDeviceCaps(hScreen, DeviceCap.LOGPIXELSX);
                var dpiY = (double)GetDeviceCaps(hScreen, DeviceCap.LOGPIXELSY);
                var wFactor = dpiX / DPI_PER_IN;
                var hFactor = dpiY / DPI_PER_IN;
                return new PointF((float)wFactor, (float)hFactor);
            }
            catch (EntryPointNotFoundException)
            {
                // Without the Windows device-context calls (e.g. under Mono) GDI+ gives the DPI.
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return new PointF(graphics.DpiX / DPI_PER_IN, graphics.DpiY / DPI_PER_IN);
            }
            finally
            {
                if (hScreen != IntPtr.Zero)
                {
                    ReleaseDC(IntPtr.Zero, hScreen);
                }
            }

        }

        /// <summary>
        /// Same lookup as CalcScalingFactor, but it returns the raw DPI. On the GDI+ route,
        /// fractional values are rounded to whole numbers, e.g. 119.6 becomes 120.
        /// </summary>
        public static System.Drawing.Point GetSystemDpi()
        {
            IntPtr hScreen = IntPtr.Zero;
            try
            {
                var dpi = new System.Drawing.Point();
                hScreen = GetDC(IntPtr.Zero);
                dpi.X = GetDeviceCaps(hScreen, DeviceCap.LOGPIXELSX);
                dpi.Y = GetDeviceCaps(hScreen, DeviceCap.LOGPIXELSY);
                return dpi;
            }
            catch (EntryPointNotFoundException)
            {
                // Without the Windows device-context calls (e.g. under Mono) GDI+ gives the DPI.
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return System.Drawing.Point.Round(new PointF(graphics.DpiX, graphics.DpiY));
            }
            finally
            {
                if (hScreen != IntPtr.Zero)
                {
                    ReleaseDC(IntPtr.Zero, hScreen);
                }
            }

        }

        /// <summary>
        /// Shows the import request dialog modally with the given scale and path and returns true
        /// only for DialogResult.OK; the using block disposes the form once it closes.
        /// </summary>
        public static bool ShowRequest(string savedPath, float scaleFactor)
        {
            using (ImportRequestBox form = new ImportRequestBox())
            {
                form.ScaleFactor = scaleFactor;
                form.SavedPath = savedPath;
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Buffer content is decoded to a string in memory through EncodeString, while File content
        /// is opened as a text stream. The caller owns the returned reader and must dispose it,
        /// which in the file case releases the file handle. Any other type throws
        /// ArgumentException.
        /// </summary>
        public static TextReader GetTextReader(this ICryptocontent content)
        {
            switch (content.Type)
            {
                case CryptocontentTypeEnum.Buffer:
                    return new StringReader(content.Content.EncodeString());
                case CryptocontentTypeEnum.File:
                    return File.OpenText(content.FilePath);
                default:
                    throw new ArgumentException($"Cryptocontent Type {content.Type} failed");
            }
        }

        /// <summary>
        /// Both branches overwrite an existing file at filePath: WriteAllBytes replaces it, and
        /// Copy is called with overwrite set to true.
        /// </summary>
        public static void SaveToFile(this ICryptocontent content, string filePath)
        {
            switch (content.Type)
            {
                case CryptocontentTypeEnum.Buffer:
                    File.WriteAllBytes(filePath, content.Content);
                    break;
                case CryptocontentTypeEnum.File:
                    File.Copy(content.FilePath, filePath, true);
                    break;
                default:
                    throw new ArgumentException($"Cryptocontent Type {content.Type} failed");
            }
        }

        /// <summary>
        /// Writes only after the user confirms the request dialog; otherwise it returns false and
        /// leaves dstFilePath untouched.
        /// </summary>
        public static bool ContentToTempFile(byte[] content, string dstFilePath, float scaleFactor)
        {
            if (ShowRequest(dstFilePath, scaleFactor))
            {
                File.WriteAllBytes(dstFilePath, content);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds data dir\Resources\id\file name, creating the Resources and id folders on the
        /// way, and keeps only the file-name part of filePath. The id adds a fresh random number to
        /// the link's hash code, so repeated calls for the same link usually give different
        /// folders.
        /// </summary>
        public static string CreateResourceFilePath(StealthLink link, string filePath)
        {
            var id = link.GetHashCode() + new Random().Next();
            return Path.Combine( GetDataDir( "Resources", $"{id}"), Path.GetFileName(filePath));
        }

        public static string GetLogDir()
        {
            return GetDataDir("log");
        }

        /// <summary>
        /// Starts from the product folder under the user's local application data and appends each
        /// subdir in order, creating every missing level. For example, ("Resources", "42") ensures
        /// both ...\Resources and ...\Resources\42 exist. With null or no arguments it returns the
        /// product folder itself.
        /// </summary>
        public static string GetDataDir(params string[] subdirs)
        {
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsManager.ProductName);
            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);
            if (subdirs != null && subdirs.Any())
            {
                foreach (var subdir in subdirs)
                {
                    dataPath = Path.Combine(dataPath, subdir);
                    if (!Directory.Exists(dataPath))
                        Directory.CreateDirectory(dataPath);
                }
            }
            return dataPath;
        }

        /// <summary>
        /// Extension method on string. PathFileExists also answers true for an existing directory,
        /// while the File.Exists fallback answers false for one, so a folder path can get different
        /// answers on the two routes.
        /// </summary>
        public static bool FileExistsFast(this string filePath)
        {
            try
            {
                return PathFileExists(new System.Text.StringBuilder(filePath));
            }
            catch (DllNotFoundException)
            {
                // Without shlwapi (e.g. under Mono) the managed check answers for a file.
                return File.Exists(filePath);
            }
        }

        /// <summary>
        /// Product folder under the system temp path, created if it is missing.
        /// </summary>
        public static string GetSystemTempPath()
        {
            string tempPath = Path.Combine(Path.GetTempPath(), SettingsManager.ProductName);
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        /// <summary>
        /// Prefers the configured SettingsManager.TempPath when that folder exists. On that route
        /// the product subfolder is returned without being created; GenerateTempFolder still works
        /// there, because Directory.CreateDirectory also creates missing parent folders.
        /// </summary>
        public static string GetTempPath()
        {
            if (Directory.Exists(SettingsManager.TempPath))
            {
                return Path.Combine(SettingsManager.TempPath, SettingsManager.ProductName);
            }
            else
            {
                return GetSystemTempPath();
            }
        }

        /// <summary>
        /// Every call creates a new folder with a random eight-character name under GetTempPath.
        /// </summary>
        public static string GenerateTempFolder()
        {
            var tempFolder = Path.Combine(GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        /// <summary>
        /// Returns only a file name, not a path, and creates nothing; ext must carry its own dot,
        /// e.g. ".pdf" gives a name like "k3j2x9q1.pdf".
        /// </summary>
        public static string GenerateTempFile(string ext)
        {
            var tempFile = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ext;
            return tempFile;
        }

        /// <summary>
        /// Extension method on the extension string: every call creates a new temp folder and
        /// returns a random file path inside it, without creating the file.
        /// </summary>
        public static string GenerateTempFilePath(this string ext)
        {
            var tempFolder = GenerateTempFolder();
            var tempFile = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ext;
            return Path.Combine(tempFolder, tempFile);
        }

        /// <summary>
        /// Replaces character for character, so the length stays the same. Separators are replaced
        /// too, so passing a whole path flattens it, e.g. "a/b.txt" becomes "a_b.txt".
        /// </summary>
        public static string GetFileSafety(string file, char replaceTo = '_')
        {
            return new string(file.Select((char c) => InvalidChars.Contains(c) ? replaceTo : c)
                                  .ToArray());
        }

        /// <summary>
        /// Invalid characters are replaced before Path.GetExtension runs, so "dir.v2/readme"
        /// becomes "dir.v2_readme" and yields ".v2_readme". A path with no extension, or one ending
        /// in a dot, yields ".msg".
        /// </summary>
        public static string GetExtSafety(string filePath, char replaceTo = '_')
        {
            var ext = Path.GetExtension(new string(filePath.Select((char c) => InvalidChars.Contains(c) ? replaceTo : c).ToArray()));
            return string.IsNullOrEmpty(ext) ? ".msg" : ext;
        }

        /// <summary>
        /// The registry route runs first, then the temp-file route with "1" put before the
        /// extension, and any exception from either route gives null. The returned bitmap is the
        /// cached instance shared by all callers, so disposing it would leave a disposed bitmap in
        /// the cache for later calls.
        /// </summary>
        public static Bitmap IconFromExtension(string fileExt, bool largeIcon = false)
        {
            try
            {
                var icon = GetIconFromExtension(fileExt, largeIcon);
                if (icon == null)
                {
                    icon = GetIconFromDummyFile("1" + fileExt, largeIcon);
                }
                return icon;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Re-encodes the picture as JPEG at falling quality until the bytes fit the limit or the
        /// factor drops to 0.01 or below. The first factor is the limit divided by the input size,
        /// and it halves each round: a 300 KB input with a 100 KB limit tries 0.333, then 0.167,
        /// then 0.083, and so on. Input already within the limit comes back unchanged and is never
        /// decoded, and a zero limit gives a first factor of 0, so the input also comes back
        /// unchanged.
        /// </summary>
        public static byte[] ReducePictureAsContent(byte[] inputContent, long limit)
        {
            Bitmap inputImage = null;
            // Decodes the input at most once, and only if a round runs. Every round starts from
            // this original, so quality losses do not build up between rounds; the finally block
            // disposes the decoded bitmap.
            Func<Bitmap> lazyInputImage = () =>
            {
                if (inputImage == null)
                {
                    inputImage = (Bitmap)new ImageConverter().ConvertFrom(inputContent);
                }
                return inputImage;
            };
            try
            {
                byte[] outputContent = inputContent;
                for (double factor = limit / (double)inputContent.LongLength; outputContent.Length > limit && factor > 0.01; factor *= 0.5)
                {
                    using (var outputImage = ReduceImage(lazyInputImage(), factor))
                    {
                        outputContent = (byte[])new ImageConverter().ConvertTo(outputImage, typeof(byte[]));
                    }
                }
                return outputContent;
            }
            finally
            {
                if (inputImage != null)
                {
                    inputImage.Dispose();
                    inputImage = null;
                }
            }
        }

        /// <summary>
        /// Measures the image's encoded size through ImageConverter, then reduces from the original
        /// image each round with the same factor schedule. It returns inputImage itself when the
        /// image already fits, and otherwise the last reduced image.
        /// </summary>
        public static Image ReducePictureAsImage(this Image inputImage, long limit)
        {
            Image outputImage = inputImage;
            byte[] outputContent = (byte[])new ImageConverter().ConvertTo(outputImage, typeof(byte[]));
            for (double factor = limit / (double)outputContent.Length; outputContent.Length > limit && factor > 0.01; factor *= 0.5)
            {
                outputImage = ReduceImage(inputImage, factor);
                outputContent = (byte[])new ImageConverter().ConvertTo(outputImage, typeof(byte[]));
            }
            return outputImage;
        }

        /// <summary>
        /// Keeps the pixel size and lowers only the JPEG quality. A factor below 0.8 becomes
        /// quality factor*100, truncated (0.333 gives 33), and 0.8 or above is capped at 80. Save
        /// receives the JPEG codec entry found by format id among GetImageDecoders, and First
        /// throws if there is none.
        /// </summary>
        private static Image ReduceImage(Image input, double factor)
        {
            var quality = factor < 0.8 ? (int)(factor * 100) : 80;
            var imageDecoder = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            using (MemoryStream ms = new MemoryStream())
            {
                input.Save(ms, imageDecoder, parameters);
                var outputContent = ms.ToArray();
                return (Bitmap)(new ImageConverter().ConvertFrom(outputContent));
            }
        }

        private static HashSet<string> pictureTypes = null;
        /// <summary>
        /// Built on first read and stored in pictureTypes; every entry is lowercase with a leading
        /// dot, to match the lowered input of IsPictureType.
        /// </summary>
        private static HashSet<string> PictureTypes
        {
            get
            {
                var value = pictureTypes;
                if (value == null)
                {
                    value = new HashSet<String>();
                    value.Add(".emf");
                    value.Add(".wmf");
                    value.Add(".jpg");
                    value.Add(".jpeg");
                    value.Add(".jfif");
                    value.Add(".jpe");
                    value.Add(".png");
                    value.Add(".bmp");
                    value.Add(".dib");
                    value.Add(".rle");
                    value.Add(".gif");
                    value.Add(".emz");
                    value.Add(".wmz");
                    value.Add(".pcz");
                    value.Add(".tif");
                    value.Add(".tiff");
                    value.Add(".eps");
                    value.Add(".pct");
                    value.Add(".pict");
                    value.Add(".wpg");
                    pictureTypes = value;
                }
                return value;
            }
        }

        /// <summary>
        /// Matches case-insensitively through ToLower, and the dot is required: "png" gives false
        /// and ".PNG" gives true. Null or empty input gives false.
        /// </summary>
        public static bool IsPictureType(string ext)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            return PictureTypes.Contains(ext.ToLower());
        }

        /// <summary>
        /// Picture extensions are checked first, and the rest are matched case-insensitively, with
        /// anything unlisted giving Unknown. A null ext passes IsPictureType as false and then
        /// throws at ToLower.
        /// </summary>
        public static DocumentTypeEnum GetDocumentType(string ext)
        {
            if (IsPictureType(ext))
            {
                return DocumentTypeEnum.Picture;
            }
            switch (ext.ToLower())
            {
                case ".txt":
                    return DocumentTypeEnum.PalinText;
                case ".rtf":
                    return DocumentTypeEnum.RichText;
                case ".htm":
                case ".html":
                    return DocumentTypeEnum.HTML;
                case ".pdf":
                    return DocumentTypeEnum.PDF;
                case ".doc":
                case ".docx":
                case ".dot":
                case ".dotx":
                    return DocumentTypeEnum.OfficeWord;
                case ".xls":
                case ".xlsx":
                case ".xlt":
                case ".xltx":
                    return DocumentTypeEnum.OfficeExcel;
                case ".ppt":
                case ".pptx":
                case ".pot":
                case ".potx":
                    return DocumentTypeEnum.OfficePowerPoint;
                default:
                    return DocumentTypeEnum.Unknown;
            }
        }
    }
}
