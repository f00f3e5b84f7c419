/*
 * Uploads a mail body and its separate resources through the add-in's StartUpload, then reports
 * progress and one final link or error through the Processing and Complete events. Start reuses
 * matching resources from the previous call and inlines small pictures into an HTML body. It then
 * starts uploads of the remaining resources, or of the body alone when nothing else is left.
 * Pending requests are kept in waits by request id, and the listener callbacks update those
 * resources. Once no attachment still lacks a link, the serialized resource list is uploaded as a
 * structure resource, and Complete fires when the last pending request finishes. Dispose deletes
 * the temporary files written for large resources.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using NLog;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ILogger = ClientTypes.ILogger;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.ContentManagers {
	/// <summary>
	/// Выполняет загрузку писем
	/// </summary>
	internal class UploadContentManager : IUploadManager, IDisposable, IContent, IUploadListener {
		/// <summary>
		/// Shared across instances; each instance's first Logger access takes the next value to
		/// name its logger, e.g. Upload_0, then Upload_1.
		/// </summary>
		static int counter;
		ILogger logger;
		/// <summary>
		/// Pending uploads keyed by request id: StartUpload adds them, Complete removes them, and
		/// an empty map after a removal is what lets the final Complete event fire.
		/// </summary>
		private readonly ConcurrentDictionary<int, RdResource> waits;
		private IEnumerable<EmailAddress> addresses;
		private RestrictionsEnum restrictions;
		private DateTime? recallDelayed;
		/// <summary>
		/// Resources of the current Start call, body included; PackInlinePictures drops those it
		/// inlined, and UploadStruscture serializes what remains.
		/// </summary>
		private readonly List<RdResource> contents;
		/// <summary>
		/// Resources of the previous Start call, so a repeated Start with partially equal resources
		/// keeps their state, request id and link instead of building new uploads.
		/// </summary>
		private readonly List<RdResource> cachedResources;
		/// <summary>
		/// Each temporary file path is paired with how many parent directory levels
		/// ClearTemporaryFiles may try to remove.
		/// </summary>
		private readonly HashSet<Tuple<string, int>> temporaryFiles;
		/// <summary>
		/// Set only while PackInlinePictures runs; GetResource collects here the resources it hands
		/// out for inlining.
		/// </summary>
		private HashSet<RdResource> embedded;
		/// <summary>
		/// The resource whose link becomes the final result: the serialized resource list, or the
		/// body itself when it is the only content.
		/// </summary>
		private RdResource structure;
		private bool stopped;

		private static ContentInclusionEnum ContentInclusion => SettingsManager.ContentInclusion;
		/// <summary>
		/// Kilobytes to bytes, e.g. a setting of 64 gives 65536; GetResource refuses larger
		/// resources for inlining.
		/// </summary>
		private static int SizeLimitBytes => SettingsManager.LimitKb_ForEmbedBase64 * 1024;
		/// <summary>
		/// Megabytes to bytes, computed in decimal before truncation, so a setting of 1.5 gives
		/// 1572864; StartUpload uploads larger resources from a file.
		/// </summary>
		private static long SizeLimitTransferAsFile => (long) (SettingsManager.LimitMb_TransferAsFile * 1024 * (decimal)1024);
		private ILogger Logger => logger ?? (logger = new LoggerWrap(LogManager.GetLogger(string.Format("Upload_{0}", counter++))));

		public UploadContentManager(IClientKey clientKey) {
			temporaryFiles = new HashSet<Tuple<string, int>>();
			Client = clientKey.GetKey();
			contents = new List<RdResource>();
			cachedResources = new List<RdResource>();
			waits = new ConcurrentDictionary<int, RdResource>();
			// Stays registered in the add-in's UpdatableList until Dispose removes it.
			Globals.ThisAddIn.UpdatableList.Add(this);
			Logger.Debug(string.Format(".ctor({0})", Client));
		}

		void IDisposable.Dispose() {
			ClearTemporaryFiles();
			Logger.Debug(string.Format(".dtor({0})", Client));
			Globals.ThisAddIn.UpdatableList.Remove(this);
		}

		bool IContent.IsSender => true;

		/// <summary>
		/// Called back during PackInlinePictures, and embedded must already be set. Unknown or
		/// oversized keys return null, so those resources stay separate. Returned resources are
		/// recorded so they can be removed from contents afterwards.
		/// </summary>
		public RdResource GetResource(string key) {
			var res = contents.FindResource(key);
			if (res == null || res.Size > SizeLimitBytes)
				return null;
			embedded.Add(res);
			return res;
		}

		/// <summary> Возникает, непрерывно на этапе загрузки пакета. </summary>
		public event EventHandler<EventArgs<RdResource, UploadProcessing>> Processing;

		/// <summary> Возникает по завершении загрузки пакета. </summary>
		public event EventHandler<EventArgs<IResult<StealthLink>>> Complete;

		/// <summary> Ключ для действий с клиентской частью. </summary>
		public IClientKey Client { get; }

		/// <summary>
		/// Size-weighted mean of the pending rates. For example, 100 bytes at 0.5 and 300 bytes at
		/// 1 give (50 + 300) / 400 = 0.875. It is NaN when nothing is pending.
		/// </summary>
		float IUploadManager.UploadingRate {
			get {
				if (waits.Any()) {
					long summary = 0;
					double uploaded = 0;
					waits.Values.ToList().ForEach(r => {
						summary += r.Size;
						uploaded += r.ProcessingRate * r.Size;
					});
					return (float) (uploaded / summary);
				}
				return float.NaN;
			}
		}

		/// <summary>
		/// Throws when resources is null or empty, or when no body is found. Returns the error of
		/// the last resource that failed to start, or null.
		/// </summary>
		IResult IUploadManager.Start(
			IEnumerable<EmailAddress> addresses,
			RestrictionsEnum restrictions,
			IEnumerable<RdResource> resources,
			DateTime? recallDelayed) {
			IResult result = null;
			if (resources == null || !resources.Any())
				throw new ArgumentException("resources");

			this.addresses = addresses;
			this.restrictions = restrictions;
			this.recallDelayed = recallDelayed;
			// Runs before the body lookup, so cached resources with their upload state replace
			// equal incoming ones.
			ActualizeContents(resources);

			var body = contents.GetBody();
			if (body == null || body.Size < 0)
				throw new Exception("Can not Upload empty resource:" + body.GetKey());
			Logger.Info(string.Format(
				"Start(Subject.Length[{0}], resources[{1}] => '{2}')",
				body.DisplayText.Length,
				contents.Count,
				addresses.AsString()));

			// Reset before any upload starts so the callbacks raise events again after an earlier
			// Stop.
			stopped = false;

			//если письмо
			if (body.Type == ResourceTypeEnum.rrteBodyHtml)
				PackInlinePictures(body);

			// Attachments are started first; the structure is uploaded here only when none is
			// pending and none failed, otherwise LinkObtained uploads it later.
			if (contents.Count > 1) {
				bool noResources = true;
				foreach (var res in contents.Where(r => !r.IsBody).ToList()) {
					if (StartUpload(res))
						noResources = false;
					// A failed start is copied to the caller's resource with the same key, so the
					// caller sees it. It also stops the immediate structure upload.
					if (res.Error.IsError()) {
						noResources = false;
						var key = res.GetKey();
						resources.First(r1 => r1.GetKey() == key).Error = res.Error;
						result = res.Error.Cast<string>(key);
					}
				}
				if (noResources)
					UploadStruscture();
			}
			else {
				// A lone body is its own structure; if it needs no new upload, for example because
				// it is already stored, its existing link is reported at once.
				structure = body;
				if (!StartUpload(body))
					RaiseComplete(body.Link);
			}
			return result;
		}

		/// <summary>
		/// Later Processing and Complete callbacks still update resource state but raise no events;
		/// listeners get a cancelled result now.
		/// </summary>
		void IUploadManager.Stop() {
			stopped = true;
			Logger.Info("Stop()");
			RaiseComplete(TypesExt.ErrCancelled.Cast(StealthLink.Empty));
		}

		/// <summary>
		/// Ids that are not pending are ignored. On success, the link is stored and, if a delay was
		/// given, a recall of it is scheduled.
		/// </summary>
		void IUploadListener.LinkObtained(int requestId, IResult<StealthLink> result) {
			if (!waits.ContainsKey(requestId))
				return;
			var resource = waits[requestId];
			using (Logger.EnterFunction("LinkObtained()")) {
				if (result.IsError()) {
					resource.Error = result;
					resource.State = ResourceStatusEnum.rseFail;
				}
				else {
					resource.Link = result.Value;
					if (recallDelayed.HasValue)
						StartRecallDelayed(result.Value, recallDelayed.Value);
				}
				Logger.Info(string.Format("LinkObtained({0}) => {1}", requestId, result));

				// When an attachment gets its link and no pending resource still lacks one, the
				// structure is built and uploaded. The body and the structure itself never trigger
				// this.
				if (!resource.IsBody && resource != structure)
					if (!waits.Any(r => r.Value.Link.IsEmpty))
						UploadStruscture();
			}
		}

		void IUploadListener.Processing(int requestId, UploadProcessing processing) {
			if (!waits.ContainsKey(requestId))
				return;
			var resource = waits[requestId];

			using (Logger.EnterFunction($"Processing({processing.ObtainedLink}, {processing.AsPercent()})")) {
				// Stored before the stopped check, so UploadingRate stays current even after Stop.
				resource.ProcessingRate = processing.AsPercent();
				if (stopped)
					return;
				var arg = ReferenceEquals(resource, structure) ? (RdResource) null : resource; //информацию об этом данные не содержат
				// CompareExchange with null and null only reads the delegate field atomically, so
				// the check and the call use the same handler.
				var handler = Interlocked.CompareExchange(ref Processing, null, null);
				handler?.Invoke(this, EventArgsExt.Create(arg, processing));
			}
		}

		void IUploadListener.Complete(int requestId, IResult result) {
			// TryRemove lets each request complete only once; unknown or repeated ids are ignored.
			if (!waits.TryRemove(requestId, out RdResource resource))
				return;
			using (Logger.EnterFunction("Complete()")) {
				IResult<StealthLink> resultWrap = null;
				Logger.Info($"Complete({requestId}) => {result}");
				if (result.IsError()) {
					resource.Error = result;
					resource.State = ResourceStatusEnum.rseFail;
				}
				else {
					resource.ProcessingRate = 1;
					resource.State = ResourceStatusEnum.rseStored;
				}

				if (stopped)
					return;

				// Complete is raised only when the last pending request finishes; the link is the
				// structure's if there is one, otherwise the single resource's, unless this or an
				// earlier resource failed, whose error is raised instead.
				if (!waits.Any()) {
					var failed = contents.FirstOrDefault(r => r.Error.IsError());
					if (result.IsError())
						resultWrap = result.Cast(StealthLink.Empty);
					else if (failed != null)
						resultWrap = failed.Error.Cast(StealthLink.Empty);
					else
						resultWrap = structure != null
							? structure.Link.CreateResult()
							: contents.First().Link.CreateResult();
				}
				if (resultWrap != null)
					RaiseComplete(resultWrap);
			}
		}

		private void RaiseComplete(StealthLink link) {
			RaiseComplete(TypesExt.CreateResult(link));
		}

		private void RaiseComplete(IResult<StealthLink> result) {
			var arg = EventArgsExt.Create(result);
			Interlocked.CompareExchange(ref Complete, null, null)?.Invoke(this, arg);
		}

		/// <summary>
		/// Each incoming resource is replaced by a PartialEquals match from the previous call. The
		/// match has its error cleared, and rseFail becomes rseNew so StartUpload retries it.
		/// Stored or uploading matches keep their state. Afterwards the cache holds exactly this
		/// call's contents.
		/// </summary>
		private void ActualizeContents(IEnumerable<RdResource> newContents) {
			contents.Clear();
			foreach (var rNew in newContents) {
				var resource = cachedResources.FirstOrDefault(cr => cr.PartialEquals(rNew));
				if (resource != null) {
					resource.Error = null;
					if (resource.State == ResourceStatusEnum.rseFail)
						resource.State = ResourceStatusEnum.rseNew;
				}
				contents.Add(resource ?? rNew);
			}
			cachedResources.Clear();
			cachedResources.AddRange(contents);
		}

		/// <summary>
		/// The HTML is read from the Content bytes in AllResourcesSeparate mode and from Base64
		/// otherwise, and it is written back to the same place. Resources that GetResource handed
		/// out are then removed from contents, so they are not uploaded separately.
		/// </summary>
		private void PackInlinePictures(RdResource bodyResource) {
			var content = ContentInclusion == ContentInclusionEnum.AllResourcesSeparate ? bodyResource.Content.EncodeString() : bodyResource.Base64;
			embedded = new HashSet<RdResource>();
			var newContent = HtmlHelper.ConvertInlinePicturesAsBase64(content, HtmlHelper.ImagePattern, this);

			if (ContentInclusion == ContentInclusionEnum.AllResourcesSeparate)
				bodyResource.Content = newContent.DecodeBytes();
			else
				bodyResource.Base64 = newContent;

			contents.RemoveAll(c => embedded.Contains(c));
			embedded = null;
		}

		/// <summary>
		/// Serializes the whole contents list into a new resource of type rrteInvalid. An existing
		/// structure that PartialEquals it is kept, so its upload state and link are reused. If no
		/// new upload is needed, its link is reported at once.
		/// </summary>
		private void UploadStruscture() {
			var bytes = contents.XmlSerialize().DecodeBytes();
			var newBodyRes = new RdResource {
				Version = ThisAddIn.Version,
				AppType = AppTypeEnum.Outlook,
				Content = bytes,
				Size = bytes.Length,
				Type = ResourceTypeEnum.rrteInvalid
			};

			if (structure == null || !structure.PartialEquals(newBodyRes))
				structure = newBodyRes;
			if (!StartUpload(structure))
				RaiseComplete(structure.Link);
		}

		/// <summary>
		/// Only rseNew resources start a request. Returns true when the resource is now pending in
		/// waits, and false when it failed or is already stored.
		/// </summary>
		private bool StartUpload(RdResource resource) {
			IResult<int> requestId = null;
			if (resource.State == ResourceStatusEnum.rseNew) {
				// Above the file limit, the upload uses the resource's own FileName if that file
				// exists. Otherwise Cryptocontent is saved to a new path, which is recorded for
				// deletion with up to two directory levels.
				if (resource.Size > SizeLimitTransferAsFile) {
					var filePath = resource.FileName;
					if (!FilesHelper.FileExistsFast(filePath)) {
						filePath = FilesHelper.CreateResourceFilePath(resource.Link, resource.FileName);
						FilesHelper.SaveToFile(resource.Cryptocontent, filePath);
						temporaryFiles.Add(Tuple.Create(filePath, 2));
					}
					requestId = Globals.ThisAddIn.StartUpload(Client, filePath, addresses, restrictions);
				}
				else {
					byte[] bytes = null;
					// A body is sent as a one-item serialized resource list, the same list format
					// UploadStruscture produces.
					if (resource.IsBody) {
						var resourcesStruct = new List<RdResource> { resource };
						bytes = resourcesStruct.XmlSerialize().DecodeBytes();
					}
					else {
						bytes = resource.Content;
						if (bytes == null)
							bytes = resource.Base64.DecodeBytes();
						// Empty content becomes a single space byte, so a zero-length upload is
						// never requested.
						if (bytes == null || bytes.Length == 0)
							bytes = new byte[] { (byte)' ' };
					}
					requestId = Globals.ThisAddIn.StartUpload(Client, bytes, addresses, restrictions);
				}
				if (requestId.IsError()) {
					resource.Error = requestId;
					resource.State = ResourceStatusEnum.rseFail;
				}
				else {
					resource.Error = null;
					resource.UploadRequestId = requestId.Value;
					resource.State = ResourceStatusEnum.rseUploading;
				}
			}

			if (!resource.Error.IsError()) {
				// A resource that already has a valid link is tracked, and true is returned, only
				// if it has not finished; false tells the caller that nothing new is pending.
				if (resource.Link.IsValid) {
					if (resource.State != ResourceStatusEnum.rseStored)
						waits.AddOrUpdate(resource.UploadRequestId, resource, (link, res) => resource);
					return resource.State != ResourceStatusEnum.rseStored;
				}
				// Any state other than rseStored without an error, such as rseUploading, is
				// tracked under its request id and reported as pending.
				if (resource.State != ResourceStatusEnum.rseStored) {
					waits.AddOrUpdate(resource.UploadRequestId, resource, (id, res) => resource);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The recall is keyed by this manager's client and the uploaded link.
		/// </summary>
		private void StartRecallDelayed(StealthLink link, DateTime delay) {
			var key = new ResourceKey(Client, link);
			Globals.ThisAddIn.StartRecall(key, delay, null);
		}

		/// <summary>
		/// Deletes each file, then walks up to Item2 parent directories. Directory.Delete removes
		/// only empty directories and throws IOException otherwise, which ends the walk for that
		/// file. For example, with 2 levels, a\b\f.tmp removes b and then a if both are empty.
		/// </summary>
		private void ClearTemporaryFiles() {
			foreach (var item in temporaryFiles) {
				if (FilesHelper.FileExistsFast(item.Item1)) {
					File.Delete(item.Item1);
					Logger.Debug($"DeleteTempFile(" + item.Item1 + ")");
				}

				var dirPath = Path.GetDirectoryName(item.Item1);
				for (int index = 0; index < item.Item2; index++) {
					if (Directory.Exists(dirPath)) {
						try {
							Directory.Delete(dirPath);
							Logger.Debug($"DeleteTempDirectory(" + dirPath + ")");
							dirPath = Path.GetDirectoryName(dirPath);
						}
						catch (IOException) {
							break;
						}
					}
				}
			}
		}
	}
}
