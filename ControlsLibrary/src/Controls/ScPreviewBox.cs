/*
 * Shows a preview of a file or an in-memory byte buffer inside a Windows Forms control. It first
 * tries a shell preview handler found in the registry for the content's extension and, if that
 * fails, a PictureBox for picture types. Each Preview call runs Prepare, which releases whatever
 * was shown before, then stores the extension in typeExtension, which the registry lookup, the
 * temp file names and the picture check all read. The handler or PictureBox stays in
 * currentPreviewHandler until FinalReleasePreviewHandler unloads and disposes it. While nothing
 * covers the control, OnPaint draws a text chosen by ErrorState, and failures keep their exception
 * in Error.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Hosts at most one preview at a time, because each load first releases the previous one:
    /// either a COM preview handler drawing into this control's window or a child PictureBox.
    /// </summary>
    public class ScPreviewBox : Control
    {
        /// <summary>
        /// Temp files written for byte content by the handler loads; they are deleted only in
        /// Dispose, after the handler has been released, and the set records each path once.
        /// </summary>
        private readonly HashSet<string> temporaryFiles = new HashSet<string>();

        public ScPreviewBox()
        {
        }

        public ScPreviewBox(IContainer container)
            : this()
        {
            // Adding the control to the container lets the container dispose it together with its
            // other components.
            container.Add(this);
        }

        #region PROPERTIES

        /// <summary>
        /// Starts empty rather than null, which Mono's window creation does not accept.
        /// </summary>
        [Browsable(false)]
        public override string Text { get; set; } = string.Empty;

        /// <summary>
        /// Size in bytes above which byte content is decoded and passed through
        /// ReducePictureAsImage instead of being shown as it is; it defaults to 0, so then every
        /// non-empty picture takes that path.
        /// </summary>
        public int LimitForPicture { get; set; }

        /// <summary>
        /// Exception from the last failed load. It is cleared whenever ErrorState changes value, so
        /// each catch block sets ErrorState first and Error after it.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Height in pixels to which tall images are scaled down in a 32-bit process.
        /// </summary>
        private const int THUMBNAIL_MIN_HEIGHT = 1024 * 1;
        /// <summary>
        /// Name used to find the picture box among Controls in OnResize.
        /// </summary>
        private const string PictureBoxName = "imgPictureBox";
        private const string MsgPreviewBlank = "";

        /// <summary>
        /// CLSID of the COM handler in currentPreviewHandler, or Guid.Empty after a release or when
        /// the custom path is used.
        /// </summary>
        private Guid currentPreviewHandlerGuid;
        /// <summary>
        /// Holds either a COM preview handler object or the PictureBox shown by the custom path;
        /// FinalReleasePreviewHandler tells them apart by type.
        /// </summary>
        private object currentPreviewHandler;

        /// <summary>
        /// Wrapper over byte content given to a stream-initialized handler; it is disposed in
        /// FinalReleasePreviewHandler after the handler is unloaded.
        /// </summary>
        private StreamWrapper previewStream;

        /// <summary>
        /// Holds the name of one of the Msg members, which GetMessage maps to the text shown; any
        /// other string is shown as given. A null backing field reads as the preparing state.
        /// </summary>
        [Category("Pridetia")]
        public string ErrorState
        {
            get { return errorMessage ?? nameof(MsgPreviewPreparing); }
            set
            {
                // Setting the same value again is ignored, so it neither clears Error nor
                // repaints.
                if (errorMessage != value)
                {
                    errorMessage = value;
                    Error = null;
                    Invalidate();
                }
            }
        }

        [Category("Pridetia")]
        public string MsgPreviewPreparing { get; set; }

        [Category("Pridetia")]
        public string MsgPreviewNoAvailable { get; set; }

        [Category("Pridetia")]
        public string MsgPreviewCancelled { get; set; }

        [Category("Pridetia")]
        public string MsgPreviewFail { get; set; }

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Drops the current preview and switches to the preparing message. Refresh repaints at
        /// once rather than waiting for the message loop, so the message is drawn before the load
        /// that follows on the same thread.
        /// </summary>
        public void Prepare()
        {
            FinalReleasePreviewHandler();

            if (ErrorState != nameof(MsgPreviewPreparing))
            {
                ErrorState = nameof(MsgPreviewPreparing);
                Refresh();
            }
        }

        /// <summary>
        /// Works like Prepare but leaves the control in the blank state.
        /// </summary>
        internal void Clear()
        {
            FinalReleasePreviewHandler();

            if (ErrorState != nameof(MsgPreviewBlank))
            {
                ErrorState = nameof(MsgPreviewBlank);
                Refresh();
            }
        }

        /// <summary>
        /// Bytes content needs ext because there is no file name to take the extension from; any
        /// other content type throws. A failure's exception goes to the logger.
        /// </summary>
        public bool Preview(ICryptocontent cryptocontent, string ext, ILogger logger)
        {
            bool result;
            switch (cryptocontent.Type)
            {
                case CryptocontentTypeEnum.Buffer:
                    result = Preview(cryptocontent.Content, ext);
                    break;
                case CryptocontentTypeEnum.File:
                    result = Preview(cryptocontent.FilePath);
                    break;
                default:
                    throw new ArgumentException(
                        string.Format("Cryptocontent type {0} failed", cryptocontent.Type));
            }
            // Error can also be set when a handler failed but the picture fallback then succeeded,
            // so a failure may be logged while the result is true.
            if (Error != null)
                logger?.Error(Error, $"Preview of '{ext}' failed");
            return result;
        }

        /// <summary>
        /// Loads filePath through the registered shell handler if there is one, then falls back to
        /// the picture preview. It returns false and leaves a message state when neither works; a
        /// missing file gives the blank state and false.
        /// </summary>
        public bool Preview(string filePath)
        {
            var progId = Guid.Empty;
            var result = false;

            Prepare();

            //1. Проверка файл на существование
            if (!filePath.FileExistsFast())
            {
                ErrorState = nameof(MsgPreviewBlank);
            }
            else
            {
                // Path.GetExtension keeps the leading dot, e.g. ".png", and this is the form the
                // registry lookup and picture check receive.
                typeExtension = Path.GetExtension(filePath);

                progId = GetPreviewHandlerGUID(); //2. Попытка получить GUID из реестра


                if (progId != Guid.Empty)
                {
                    result = LoadPreviewWithProgGuid(progId, filePath); //3. Загрузка встроенными обработчиками
                }

                // Also reached when the handler load failed, so a handler error still gets the
                // picture fallback.
                if (!result)
                {
                    result = LoadCustomPreview(filePath); //4. Кастомный просмотр
                }
            }
            return result;
        }

        /// <summary>
        /// Same flow for in-memory content. The type argument replaces the file extension and is
        /// stored verbatim, so it should carry the leading dot, as in ".png", to behave like the
        /// file path flow.
        /// </summary>
        public bool Preview(byte[] content, string type)
        {
            var progId = Guid.Empty;
            var result = false;

            Prepare();


            // Null or empty content gives the blank state and false without any registry lookup.
            if (content == null || !content.Any())
            {
                ErrorState = nameof(MsgPreviewBlank);
            }
            else
            {
                typeExtension = type;

                progId = GetPreviewHandlerGUID(); //2. Попытка получить GUID из реестра


                if (progId != Guid.Empty)
                {
                    result = LoadPreviewWithProgGuid(progId, content); //3. Загрузка встроенными обработчиками
                }

                if (!result)
                {
                    result = LoadCustomPreview(content); //4. Кастомный просмотр
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Keeps the native handler's drawing area equal to the client area and recentres the
        /// picture box after a size change.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            var previewHandler = currentPreviewHandler as IPreviewHandler;
            if (previewHandler != null)
            {
                var rect = ClientRectangle;
                previewHandler.SetRect(ref rect);
            }

            if (Controls.ContainsKey(PictureBoxName))
                this.SetPictureToCenter((PictureBox) Controls[PictureBoxName]);

            base.OnResize(e);
        }

        /// <summary>
        /// Draws the text for the current state, centred and in italics, with an ellipsis when it
        /// does not fit.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var message = GetMessage(ErrorState);
            TextRenderer.DrawText(e.Graphics, message, new Font(Font, FontStyle.Italic), ClientRectangle, ForeColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);

            base.OnPaint(e);
        }

        /// <summary>
        /// Releases the handler first so it lets go of the temp files, then tries to delete each
        /// recorded file from a copy of the set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                FinalReleasePreviewHandler();

                // A file still locked by a handler cannot be deleted and is left on disk.
                temporaryFiles.ToList().ForEach(tf =>
                {
                    try
                    {
                        File.Delete(tf);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                });
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Feeds byte content to the handler with CLSID guid through the first interface it
        /// supports, in the order stream, file, shell item; the file and item paths write the
        /// content to a temp file first. It returns false on failure, and exceptions set the Fail
        /// state and Error.
        /// </summary>
        private bool LoadPreviewWithProgGuid(Guid guid, byte[] content)
        {
            var temporaryFilePath = string.Empty;
            try
            {
                // Releasing resets currentPreviewHandlerGuid to empty whenever a handler was held,
                // so in that case a new instance is created below.
                FinalReleasePreviewHandler();

                if (guid != currentPreviewHandlerGuid)
                {
                    currentPreviewHandlerGuid = guid;
                    // Type.GetTypeFromCLSID with Activator.CreateInstance creates the COM object;
                    // if the CLSID cannot be instantiated, CreateInstance throws and the catch
                    // block handles it.
                    var handlerIClassFactory = Type.GetTypeFromCLSID(currentPreviewHandlerGuid);
                    currentPreviewHandler = Activator.CreateInstance(handlerIClassFactory);
                }

                var hasPreviewHandler = currentPreviewHandler as IPreviewHandler;
                // An object that is not a preview handler returns false without changing the
                // state, so LoadCustomPreview may then set NoAvailable.
                if (hasPreviewHandler == null)
                {
                    return false;
                }

                var hasInitializeWithStream = currentPreviewHandler as IInitializeWithStream;
                var hasInitializeWithFile = currentPreviewHandler as IInitializeWithFile;
                var hasInitializeWithItem = currentPreviewHandler as IInitializeWithItem;

                if (hasInitializeWithStream != null)
                {
                    // The stream path needs no temp file. The wrapper stays in previewStream until
                    // release because DoPreview reads from it after Initialize.
                    previewStream = new StreamWrapper(content);
                    hasInitializeWithStream.Initialize(previewStream, (uint) StgmConstants.STGM_READ);
                }
                else if (hasInitializeWithFile != null)
                {
                    // A random base name plus typeExtension in a generated temp folder, so the
                    // file carries the extension the handler was registered for.
                    temporaryFilePath = Path.Combine(FilesHelper.GenerateTempFolder(), $"{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}{typeExtension}");
                    // If the write fails or the file is missing afterwards, the load ends in the
                    // Cancelled state.
                    if (!FilesHelper.ContentToTempFile(content, temporaryFilePath, 1f)
                        || !temporaryFilePath.FileExistsFast())
                    {
                        ErrorState = nameof(MsgPreviewCancelled);
                        return false;
                    }
                    hasInitializeWithFile.Initialize(temporaryFilePath, (uint) StgmConstants.STGM_READ);
                }
                else if (hasInitializeWithItem != null)
                {
                    temporaryFilePath = typeExtension.GenerateTempFilePath();
                    File.WriteAllBytes(temporaryFilePath, content);

                    IShellItem psi;
                    // The temp file is wrapped in an IShellItem, requested by its IID through
                    // GUID_ISHELLITEM.
                    var IShellItemCLSID = new Guid(GUID_ISHELLITEM);
                    SHCreateItemFromParsingName(temporaryFilePath, IntPtr.Zero,
                        IShellItemCLSID,
                        out psi);
                    hasInitializeWithItem.Initialize(psi, (uint) StgmConstants.STGM_READ);
                }
                else
                {
                    // A handler with none of the three initialize interfaces cannot be given the
                    // content, so the catch block turns this into the Fail state.
                    throw new EntryPointNotFoundException();
                }

                var rect = ClientRectangle;
                // SetWindow attaches the handler's output to this control's window handle, which
                // the Handle property creates if needed; DoPreview then renders it.
                hasPreviewHandler.SetWindow(Handle, ref rect);
                hasPreviewHandler.DoPreview();

                return true;
            }
            catch (Exception e)
            {
                ErrorState = nameof(MsgPreviewFail);
                Error = e; //Due to no exception message is displayed

                return false;
            }
            finally
            {
                // Runs on success and failure alike, so every temp file written here is recorded
                // for deletion on Dispose.
                if (temporaryFilePath.FileExistsFast() && !temporaryFiles.Contains(temporaryFilePath))
                    temporaryFiles.Add(temporaryFilePath);
            }
        }

        /// <summary>
        /// File overload of the handler load. It tries the file path, then a shell item, then a
        /// stream opened on the file by SHCreateStreamOnFile, and makes no temp file.
        /// </summary>
        private bool LoadPreviewWithProgGuid(Guid guid, string filePath)
        {
            try
            {
                var fileType = Path.GetExtension(filePath);

                FinalReleasePreviewHandler();

                if (guid != currentPreviewHandlerGuid)
                {
                    currentPreviewHandlerGuid = guid;
                    var handlerIClassFactory = Type.GetTypeFromCLSID(currentPreviewHandlerGuid);
                    currentPreviewHandler = Activator.CreateInstance(handlerIClassFactory);
                }

                var hasPreviewHandler = currentPreviewHandler as IPreviewHandler;
                if (hasPreviewHandler == null)
                {
                    return false;
                }

                var hasInitializeWithStream = currentPreviewHandler as IInitializeWithStream;
                var hasInitializeWithFile = currentPreviewHandler as IInitializeWithFile;
                var hasInitializeWithItem = currentPreviewHandler as IInitializeWithItem;

                if (hasInitializeWithFile != null)
                {
                    // A file removed since Preview checked it gives the Cancelled state.
                    if (!filePath.FileExistsFast())
                    {
                        ErrorState = nameof(MsgPreviewCancelled);
                        return false;
                    }
                    hasInitializeWithFile.Initialize(filePath, (uint) StgmConstants.STGM_READ);
                }
                else if (hasInitializeWithItem != null)
                {
                    IShellItem psi;
                    var IShellItemCLSID = new Guid(GUID_ISHELLITEM);
                    SHCreateItemFromParsingName(filePath, IntPtr.Zero,
                        IShellItemCLSID,
                        out psi);
                    hasInitializeWithItem.Initialize(psi, (uint) StgmConstants.STGM_READ);
                }
                else if (hasInitializeWithStream != null)
                {
                    IStream stream;
                    // PreserveSig = false turns a failing HRESULT into an exception, which lands
                    // in the catch block below.
                    SHCreateStreamOnFile(filePath, StgmConstants.STGM_READ, out stream);
                    hasInitializeWithStream.Initialize(stream, (uint) StgmConstants.STGM_READ);
                }
                else
                {
                    throw new EntryPointNotFoundException();
                }

                var rect = ClientRectangle;
                hasPreviewHandler.SetWindow(Handle, ref rect);
                hasPreviewHandler.DoPreview();

                return true;
            }
            catch (Exception e)
            {
                ErrorState = nameof(MsgPreviewFail);
                Error = e; //Due to no exception message is displayed

                return false;
            }
        }

        /// <summary>
        /// Fallback used when no handler showed the content. It clears child controls and handler
        /// state, then shows the content in a PictureBox, trying only extensions that
        /// FilesHelper.IsPictureType accepts.
        /// </summary>
        private bool LoadCustomPreview(string filePath)
        {
            Controls.Clear();
            currentPreviewHandlerGuid = Guid.Empty;
            FinalReleasePreviewHandler();

            Control control;

            if (FilesHelper.IsPictureType(typeExtension) && LoadCustomImagePreview(filePath, out control))
            {
                // Storing the PictureBox here lets FinalReleasePreviewHandler remove and dispose
                // it on the next load or on Dispose.
                currentPreviewHandler = control;
                return true;
            }

            // Only a state still at preparing becomes NoAvailable, so a Fail or Cancelled state
            // set by the handler attempt or the image load stays on screen.
            if (ErrorState == nameof(MsgPreviewPreparing))
                ErrorState = nameof(MsgPreviewNoAvailable);
            return false;
        }

        /// <summary>
        /// Byte overload of the fallback, following the same rules.
        /// </summary>
        private bool LoadCustomPreview(byte[] content)
        {
            Controls.Clear();
            currentPreviewHandlerGuid = Guid.Empty;
            FinalReleasePreviewHandler();

            Control control;
            if (FilesHelper.IsPictureType(typeExtension) &&
                LoadCustomImagePreview(content, out control))
            {
                currentPreviewHandler = control;
                return true;
            }

            if (ErrorState == nameof(MsgPreviewPreparing))
                ErrorState = nameof(MsgPreviewNoAvailable);
            return false;
        }

        /// <summary>
        /// Decodes the file into a PictureBox. The image is cloned because the using blocks close
        /// the stream, and an image from Image.FromStream needs its stream for as long as it lives.
        /// </summary>
        private bool LoadCustomImagePreview(string filePath, out Control control)
        {
            control = null;

            try
            {
                var pboxImg = new PictureBox {Name = PictureBoxName};

                using (var fs = File.OpenRead(filePath))
                using (var image = Image.FromStream(fs))
                {
                    // In a 32-bit process, images taller than THUMBNAIL_MIN_HEIGHT are shrunk to
                    // that height, with the width scaled by integer division: 4000 x 3000 becomes
                    // 4000*1024/3000 = 1365 x 1024. A 64-bit process keeps the full size.
                    if (image.Height > THUMBNAIL_MIN_HEIGHT && Environment.Is64BitProcess == false)
                    {
                        using (var image2 =
                            image.GetThumbnailImage(image.Width*THUMBNAIL_MIN_HEIGHT/image.Height,
                                THUMBNAIL_MIN_HEIGHT, null, IntPtr.Zero))
                            pboxImg.Image = image2.Clone() as Image;
                    }
                    else
                    {
                        pboxImg.Image = image.Clone() as Image;
                    }
                }

                Controls.Add(pboxImg);
                this.SetPictureToCenter(pboxImg);
                control = pboxImg;

                return true;
            }
            catch (Exception e)
            {
                ErrorState = nameof(MsgPreviewFail);
                Error = e; //Due to no exception message is displayed
            }
            finally
            {
                // Forces a garbage collection after each decode, whether it succeeded or not.
                GC.Collect();
            }

            return false;
        }

        /// <summary>
        /// Content larger than LimitForPicture bytes is decoded by ImageConverter and passed with
        /// that limit to ReducePictureAsImage; smaller content is decoded directly. Preview stops
        /// empty content earlier.
        /// </summary>
        private bool LoadCustomImagePreview(byte[] content, out Control control)
        {
            control = null;

            try
            {
                var pboxImg = new PictureBox {Name = PictureBoxName};


                if (content.Length > LimitForPicture)
                {
                    using (var bmpSource = (Bitmap) new ImageConverter().ConvertFrom(content))
                    {
                        pboxImg.Image = bmpSource.ReducePictureAsImage(LimitForPicture);
                    }
                }
                else if (content.Length > 0)
                {
                    // The MemoryStream is left open because an image from Image.FromStream keeps
                    // reading its stream.
                    pboxImg.Image = Image.FromStream(new MemoryStream(content));
                }

                Controls.Add(pboxImg);
                this.SetPictureToCenter(pboxImg);
                control = pboxImg;

                return true;
            }
            catch (Exception e)
            {
                ErrorState = nameof(MsgPreviewFail);
                Error = e;
            }

            return false;
        }

        /// <summary>
        /// Unloads and frees whatever currentPreviewHandler holds, then resets the handler fields,
        /// the stream wrapper and the child controls. It returns false when nothing was held, and
        /// in that case it resets none of them.
        /// </summary>
        private bool FinalReleasePreviewHandler()
        {
            if (currentPreviewHandler == null)
            {
                return false;
            }

            var currentHandler = currentPreviewHandler as Control;
            var hasPreviewHandler = currentPreviewHandler as IPreviewHandler;

            if (hasPreviewHandler != null)
            {
                try
                {
                    // Unload errors are ignored so the release can continue.
                    hasPreviewHandler.Unload();
                }
                catch (COMException)
                {
                }
            }
            // A PictureBox from the custom path is detached and disposed; anything else is treated
            // as a COM object and its runtime wrapper is released.
            if (currentHandler != null)
            {
                if (currentHandler.Parent != null)
                {
                    currentHandler.Parent.Controls.Remove(currentHandler);
                }
                currentHandler.Dispose();
            }
            else
            {
                try
                {
                    // FinalReleaseComObject drops all references the runtime wrapper holds, so the
                    // object must not be used again; the field is cleared below.
                    Marshal.FinalReleaseComObject(currentPreviewHandler);
                }
                catch (COMException)
                {
                }
            }

            // The stream wrapper is disposed only after the handler has been unloaded, because the
            // handler read from it.
            if (previewStream != null)
            {
                previewStream.Dispose();
                previewStream = null;
            }

            currentPreviewHandler = null;
            currentPreviewHandlerGuid = Guid.Empty;
            Controls.Clear();

            return true;
        }

        /// <summary>
        /// Looks up the registration for typeExtension and returns the handler Id of the first
        /// extension entry. It returns Guid.Empty when there is no registration, no entry or no
        /// handler, which sends Preview straight to the custom path.
        /// </summary>
        private Guid GetPreviewHandlerGUID()
        {
            var registrationData = RegistryHelper.LoadRegistrationInformation(typeExtension);
            if (registrationData != null && registrationData.Extensions.Any() &&
                registrationData.Extensions.First().Handler != null)
            {
                return registrationData.Extensions.First().Handler.Id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Maps a state name to the matching message property. Any other value returns
        /// errorMessage, which is the same string ErrorState returned, so free-form text set
        /// through ErrorState is shown as given.
        /// </summary>
        private string GetMessage(string errorState)
        {
            switch (errorState)
            {
                case nameof(MsgPreviewBlank):
                    return MsgPreviewBlank;
                case nameof(MsgPreviewPreparing):
                    return MsgPreviewPreparing;
                case nameof(MsgPreviewNoAvailable):
                    return MsgPreviewNoAvailable;
                case nameof(MsgPreviewCancelled):
                    return MsgPreviewCancelled;
                case nameof(MsgPreviewFail):
                    return MsgPreviewFail;

                default:
                    return errorMessage;
            }
        }

        #region COM 

        /// <summary>
        /// Storage mode flags from COM, of which only STGM_READ is used here. Several members share
        /// the value 0, so they cannot be told apart at run time.
        /// </summary>
        [Flags]
        public enum StgmConstants
        {
            STGM_READ = 0x00000000,
            STGM_WRITE = 0x00000001,
            STGM_READWRITE = 0x00000002,
            STGM_SHARE_DENY_NONE = 0x00000040,
            STGM_SHARE_DENY_READ = 0x00000030,
            STGM_SHARE_DENY_WRITE = 0x00000020,
            STGM_SHARE_EXCLUSIVE = 0x00000010,
            STGM_PRIORITY = 0x00040000,
            STGM_CREATE = 0x00001000,
            STGM_CONVERT = 0x00020000,
            STGM_FAILIFTHERE = 0x00000000,
            STGM_DIRECT = 0x00000000,
            STGM_TRANSACTED = 0x00010000,
            STGM_NOSCRATCH = 0x00100000,
            STGM_NOSNAPSHOT = 0x00200000,
            STGM_SIMPLE = 0x08000000,
            STGM_DIRECT_SWMR = 0x00400000,
            STGM_DELETEONRELEASE = 0x04000000,
        }

        /// <summary>
        /// Shell preview handler interface. With InterfaceIsIUnknown the declaration order fixes
        /// the vtable slots, so its methods must not be reordered or removed.
        /// </summary>
        [ComImport]
        [Guid("8895b1c6-b41f-4c1c-a562-0d564250836f")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPreviewHandler
        {
            void SetWindow(IntPtr hwnd, ref Rectangle rect);

            void SetRect(ref Rectangle rect);

            void DoPreview();

            void Unload();

            void SetFocus();

            void QueryFocus(out IntPtr phwnd);

            [PreserveSig]
            uint TranslateAccelerator(ref Message pmsg);
        }

        /// <summary>
        /// One of three initialize interfaces a handler may implement; the loaders test for them
        /// with as casts and use the first one found in their own order.
        /// </summary>
        [ComImport]
        [Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithStream
        {
            void Initialize(IStream pstream, uint grfMode);
        }

        [ComImport]
        [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithFile
        {
            void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
        }

        [ComImport]
        [Guid("7F73BE3F-FB79-493C-A6C7-7EE14E245841")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithItem
        {
            void Initialize(IShellItem pstream, uint grfMode);
        }

        /// <summary>
        /// PreserveSig = false makes a failing HRESULT throw, which the loaders' catch blocks turn
        /// into the Fail state; IidParameterIndex = 2 types the returned interface by riid.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = false, CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In] [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [Out] [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)]
            out IShellItem ppv);

        [DllImport("shlwapi.dll", EntryPoint = "SHCreateStreamOnFileW", SetLastError = false, ExactSpelling = true,
            CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateStreamOnFile(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string fileName,
            [In] StgmConstants mode,
            [Out] out IStream stream);

        /// <summary>
        /// Only passed on to IInitializeWithItem. Its methods are declared to keep the vtable order
        /// and are never called here.
        /// </summary>
        [ComImport]
        [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr pbc,
                [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                out IntPtr ppv);

            void GetParent(out IShellItem ppsi);

            void GetDisplayName(uint sigdnName, out IntPtr ppszName);

            void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

            void Compare(IShellItem psi, uint hint, out int piOrder);
        }

        /// <summary>
        /// Must match the Guid attribute on IShellItem, because it is the IID requested from
        /// SHCreateItemFromParsingName.
        /// </summary>
        private const string GUID_ISHELLITEM = "43826d1e-e718-42ee-bc55-a1e261c37bfe";
        #endregion

        /// <summary>
        /// Backing field of ErrorState; it is null until first set.
        /// </summary>
        private string errorMessage;
        /// <summary>
        /// Extension of the current content. Each Preview call sets it before the registry lookup,
        /// and it is read again for temp file names and the picture check.
        /// </summary>
        private string typeExtension;
    }
}
