/*
 * Tests four controls-library helpers, each fact on its own: picture reduction, document type by
 * extension, file existence, and the XML round trip of delivery infos. Each test makes its own
 * input: a PNG in memory, a temp file or an XML string.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Helpers;
using ControlsLibrary.Previewers;
using DeliveryInfos = ControlsLibrary.DeliveryInfos;
using Xunit;

namespace Tests.ControlsLibrary
{
	public class HelpersTests
	{
		[Fact]
		public void PictureIsReducedUnderTheByteLimit()
		{
			byte[] content;
			// The fixed seed makes the same noisy PNG on every run, and random pixels barely
			// compress, so the PNG is large.
			var random = new Random(1);
			using (var bitmap = new Bitmap(300, 300))
			using (var stream = new MemoryStream())
			{
				for (var x = 0; x < 300; x++)
					for (var y = 0; y < 300; y++)
						bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
				bitmap.Save(stream, ImageFormat.Png);
				content = stream.ToArray();
			}

			// The limit is a quarter of the PNG, e.g. 200,000 bytes allows at most 50,000.
			var reduced = FilesHelper.ReducePictureAsContent(content, content.Length / 4);

			Assert.True(reduced.Length <= content.Length / 4);
			// Assert.Same checks reference identity: a picture already within the limit must come
			// back as the same array.
			Assert.Same(content, FilesHelper.ReducePictureAsContent(content, content.Length));
		}

		[Fact]
		public void DocumentTypeFollowsTheExtension()
		{
			// The upper-case ".JPG" checks that the lookup ignores case.
			Assert.Equal(DocumentTypeEnum.Picture, FilesHelper.GetDocumentType(".JPG"));
			Assert.Equal(DocumentTypeEnum.OfficeWord, FilesHelper.GetDocumentType(".docx"));
			Assert.Equal(DocumentTypeEnum.HTML, FilesHelper.GetDocumentType(".htm"));
			Assert.Equal(DocumentTypeEnum.Unknown, FilesHelper.GetDocumentType(".xyz"));
		}

		[Fact]
		public void FileExistsFastAnswersWithoutTheWindowsShell()
		{
			// GetTempFileName creates the file, so it exists before the first check.
			var path = Path.GetTempFileName();
			Assert.True(path.FileExistsFast());
			File.Delete(path);
			Assert.False(path.FileExistsFast());
		}

		[Fact]
		public void DeliveryInfosSurviveTheXmlRoundTrip()
		{
			var infos = new DeliveryInfos { Link = (StealthLink)"svc/1", Type = ResourceTypeEnum.Attachment, Name = "a.pdf" };
			infos.AddInfos(new[] { new Info { Account = (EmailAddress)"ann@example.com", Date = new DateTime(2024, 5, 1, 10, 0, 0), Status = DeliveryStatusEnum.Read, Device = "pc1", AppType = AppTypeEnum.Outlook } });

			var loaded = CommonExt.DeserializeInfos(CommonExt.SerializeInfos(new[] { infos })).Single();

			Assert.Equal(infos, loaded);
			// Malformed XML must give null rather than throw.
			Assert.Null(CommonExt.DeserializeInfos("<not xml"));
		}
	}
}
