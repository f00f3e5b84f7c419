/*
 * Displays an image in a PictureBox, loading from a file path or from an in-memory buffer. In
 * 32-bit processes, files taller than 1024 pixels are shown as a thumbnail of that height. Buffers
 * larger than the configured kilobyte limit are reduced to fit that limit before display.
 */
using System;
using System.Drawing;
using System.IO;
using ClientTypes;
using ControlsLibrary.Helpers;

namespace ControlsLibrary.Previewers
{
    internal class PicturePreviewer : System.Windows.Forms.PictureBox, IPreviewer
    {
        #region Fields

        /// <summary>
        /// This serves both as the thumbnail height and as the multiplier from kilobytes to bytes
        /// in LimitForPicture, so a 500 KB setting means 512000 bytes.
        /// </summary>
        private const  int    THUMBNAIL_MIN_HEIGHT         = 1024;

        #endregion

        #region Properties: Public

        public int     LimitForPicture
        {
            get { return SettingsManager.LimitKb_ForPicturePreview * THUMBNAIL_MIN_HEIGHT;  }
        }

        #endregion

        #region IPreviewer

        bool IPreviewer.Preview(ICryptocontent cryptocontent)
        {
            // Any type other than Buffer is treated as a file on disk.
            return cryptocontent.Type != CryptocontentTypeEnum.Buffer ? LoadFrom(cryptocontent.FilePath) : LoadFrom(cryptocontent.Content);
        }

        #endregion

        #region Private methods

        private bool LoadFrom(string filePath)
        {
            using (var img = Image.FromFile(filePath))
            {
                if (img.Height > THUMBNAIL_MIN_HEIGHT && !Environment.Is64BitProcess)
                {
                    // The width keeps the aspect ratio with integer division: 4000x3000 becomes
                    // 1365x1024.
                    using (var thumb = img.GetThumbnailImage(img.Width*THUMBNAIL_MIN_HEIGHT/img.Height, THUMBNAIL_MIN_HEIGHT, null, IntPtr.Zero))
                        Image = thumb.Clone() as Image;
                }
                else
                    Image = img.Clone() as Image;
            }
            return true;
        }
        private bool LoadFrom(byte[] content)
        {
            // An empty array leaves Image unchanged, and true is returned either way.
            if (content.Length > LimitForPicture)
            {
                using (var bmp = (Bitmap)new ImageConverter().ConvertFrom(content))
                {
                    Image = FilesHelper.ReducePictureAsImage(bmp, LimitForPicture);
                }
            }
            else if (content.Length > 0)
            {
                // The stream is left open because an Image created from a stream needs that stream
                // for its lifetime.
                Image = Image.FromStream(new MemoryStream(content));
            }
            return true;
        }

        #endregion
    }
}
