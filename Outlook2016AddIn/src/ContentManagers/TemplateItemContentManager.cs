/*
 * Serves an Outlook mail item's hidden attachments through IContentManager as a source that is
 * already finished. The resource list is parsed from the item on first lookup and then cached.
 * Status members report complete and idle, event subscriptions are discarded, and several members
 * throw NotImplementedException. Dispose only drops the item and list references.
 */
using ClientTypes;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;

namespace Outlook2016AddIn.ContentManagers
{
	class TemplateItemContentManager : IContentManager
	{
		MailItem mailItem;
		List<RdResource> content;

		public TemplateItemContentManager(MailItem mailItem)
		{
			this.mailItem = mailItem;
		}

		List<RdResource> Content
		{
			get
			{
				// Parsing waits until first access, so the constructor never reads attachments; a
				// null result leaves content null and the next access parses again.
				return content ?? (content = OutlookHelper.ParceHiddenAttachments(mailItem, 0));
			}
		}

		#region Dispose

		bool isDisposed = false;

		protected virtual void Dispose(bool disposing)
		{
			// Both the explicit Dispose and the finalizer (disposing false) clear the same
			// references, and this flag makes later calls do nothing.
			if (isDisposed) { return; }

			mailItem = null;
			content = null;

			isDisposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~TemplateItemContentManager()
		{
			Dispose(false);
		}

		#endregion

		#region IContentManager Members

		event EventHandler<ClientTypes.EventArgs<ClientTypes.ICryptocontent>> IContentManager.ContentDownloadComplete
		{
			// Empty accessors drop every handler, so subscribers to these events are never called.
			add{}
			remove{}
		}

		event EventHandler<ClientTypes.EventArgs<RdResource>> IContentManager.ResourceDownloadComplete
		{
			add{}
			remove{}
		}

		event EventHandler IContentManager.ContentProcessing
		{
			add{}
			remove{}
		}

		event EventHandler<ClientTypes.EventArgs<StealthLink, ResourceStatusInfo>> IContentManager.ResourceStatusUpdate
		{
			add {}
			remove {}
		}

		ResourceKey IContentManager.ResourceKey
		{
			get { throw new NotImplementedException(); }
		}

		RdResource IContent.GetResource(string key)
		{
			// A lookup is what first triggers parsing of the hidden attachments.
			return Content.FindResource(key);
		}

		bool IContentManager.IsComplete
		{
			// Completion and hidden-content flags are fixed at true and IsProcessing at false,
			// since nothing is downloaded here.
			get { return true; }
		}

		bool IContentManager.IsCompleteHiddens
		{
			get { return true; }
		}

		bool IContentManager.IsProcessing
		{
			get { return false; }
		}

		ICryptocontent IContentManager.Cryptocontent
		{
			get { return null; }
		}

		bool IContent.IsSender
		{
			get { return true; }
		}

		float IContentManager.HiddenContentTotalRate
		{
			get { throw new NotImplementedException(); }
		}

		IEnumerable<RdResource> IContentManager.GetResources()
		{
			throw new NotImplementedException();
		}

		ICryptocontent IContentManager.GetBodyContent()
		{
			throw new NotImplementedException();
		}

		void IContentManager.StartParceContent(string key)
		{
			throw new NotImplementedException();
		}

		void IContentManager.StartParceContents()
		{
			throw new NotImplementedException();
		}

		void IContentManager.CancelProcessing()
		{
			throw new NotImplementedException();
		}

		#endregion  
	}
}
