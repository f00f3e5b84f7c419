/*
 * Presents attachments of a message being composed through IComposingAttachmentProxy, each with a
 * caller-supplied index. ComposingAttachmentProxy forwards to an Outlook Attachment COM object.
 * ComposingBigAttachmentProxy instead describes a file on disk by path, reports itself as a big
 * file, never hidden, and can describe itself as an RdResource.
 */
namespace Outlook2016AddIn.MailItemProxies
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using Interfaces;
	using Microsoft.Office.Interop.Outlook;
	using Utils;
	using Helpers;
	using JetBrains.Annotations;

	internal class ComposingAttachmentProxy: IComposingAttachmentProxy
	{
		[NotNull]
		private readonly Attachment   attachment;
		private readonly int          index;

		internal ComposingAttachmentProxy(int index, [NotNull] Attachment attachment)
		{
			this.index = index;
			this.attachment = attachment;
		}

		int IComposingAttachmentProxy.Index
		{
			get { return index; }
		}
		string IComposingAttachmentProxy.DisplayName
		{
			get
			{
				return attachment.DisplayName;
			}
		}
		string IComposingAttachmentProxy.PathName
		{
			get
			{
				try
				{
					// Any exception while reading the path yields null instead of propagating.
					return attachment.PathName;
				}
				catch (System.Exception)
				{
					return null;
				}
			}
		}
		decimal IComposingAttachmentProxy.Size
		{
			get
			{
				return GetSize();
			}
		}
		bool IComposingAttachmentProxy.IsHidden
		{
			get { return OutlookHelper.CheckHidden(attachment); }
		}
		bool IComposingAttachmentProxy.IsBigFile
		{
			get { return false; }
		}

		void IComposingAttachmentProxy.Delete()
		{
			attachment.Delete();
		}

		decimal           GetSize()
		{
			string        fileName = null;

			try
			{
				// Only a COMException is caught here, and the size lookup then gets a null file
				// name.
				fileName = attachment.PathName;
			}
			catch (COMException) { }

			return attachment.GetSize(fileName);
		}
	}

	internal class ComposingBigAttachmentProxy : IComposingAttachmentProxy
	{
		private readonly int index;
		private readonly string displayName;
		private readonly string filePath;
		private readonly decimal fileSize;

		public ComposingBigAttachmentProxy(int index, string filePath)
		{
			this.index = index;
			this.filePath = filePath;
			// The length is read once, here; FileInfo.Length throws if the file doesn't exist, so
			// construction fails for a missing path, and a later change to the file is not
			// reflected.
			displayName = System.IO.Path.GetFileName(filePath);

			System.IO.FileInfo info = new System.IO.FileInfo(filePath);
			fileSize = info.Length;
		}

		int IComposingAttachmentProxy.Index
		{
			get { return index; }
		}
		string IComposingAttachmentProxy.DisplayName
		{
			get
			{
				return displayName;
			}
		}
		string IComposingAttachmentProxy.PathName
		{
			get
			{
				return filePath;
			}
		}
		decimal IComposingAttachmentProxy.Size
		{
			get
			{
				return fileSize;
			}
		}
		bool IComposingAttachmentProxy.IsHidden
		{
			get { return false; }
		}
		bool IComposingAttachmentProxy.IsBigFile
		{
			get { return true; }
		}

		/// <summary>
		/// There is no Outlook attachment to remove, so the file on disk is left as is.
		/// </summary>
		void IComposingAttachmentProxy.Delete()
		{
		}

		public RdResource ParseResource()
		{
			return new RdResource
			{
				Version = ThisAddIn.Version,
				AppType = ClientTypes.AppTypeEnum.Outlook,
				Type = ResourceTypeEnum.rrteAttachmentValue,
				DisplayText = displayName,
				FileName = filePath,
				Size = (long)fileSize,
			};
		}
	}
}
