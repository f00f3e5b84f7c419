/*
 * Keeps one download manager per ResourceKey in a static concurrent registry and, for each loaded
 * email, turns the preloaded container into a set of RdResource entries. StartParceContents reads
 * that container's text as an XML list of resources, fills in inline Base64 data, starts client
 * downloads for stored resources within the size limit and asks the server for the status of the
 * rest. Client callbacks return to the private handlers, which update each resource's state, error
 * and progress and raise ResourceDownloadComplete, ContentProcessing or ResourceStatusUpdate.
 * Recall notices from Destroy or from status replies clear the contents when the current user
 * isn't the sender. Dispose removes the manager from the registry and from the add-in's updatable
 * list and deletes temporary files written for large downloads.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.ContentManagers
{
    /// <summary>
    /// Класс для управления скачиваниями ресурсов в загруженных email-письмах.
    /// </summary>
    internal class DownloadContentManager : IContentManager, IResourceDestroyListener
    {
        /// <summary>
        /// Key of the message this manager serves; its Client selects the IRdClient used for
        /// downloads and status queries, and its Link is the message-level link that the recall
        /// handlers check against.
        /// </summary>
        private readonly ResourceKey resourceKey;
        /// <summary>
        /// Sender address passed to every StartDownload call and compared with the client account
        /// to decide IsSender.
        /// </summary>
        private readonly EmailAddress senderEmail;
        /// <summary>
        /// Container per resource link: the start-time container registered when a download begins,
        /// replaced by the downloaded result on success and removed on failure. A link present here
        /// is skipped by StartParceContents when it picks downloads, and File entries have their
        /// files deleted by ClearContentsByLinks.
        /// </summary>
        private readonly ConcurrentDictionary<StealthLink, ICryptocontent> contentsByLinks;

        /// <summary>
        /// Set only by a disposing Dispose; the download handlers check it and drop late callbacks.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Message container whose text holds the XML resource list; Dispose sets it to null.
        /// </summary>
        private ICryptocontent preloadedContent;
        /// <summary>
        /// Cached result of HiddenContentTotalRate; it keeps its last value until a progress or
        /// completion handler sets totalRateDirty.
        /// </summary>
        private float totalRate;
        /// <summary>
        /// Set by the progress and completion handlers and cleared after a recomputation, so the
        /// size sum runs only when some rate has changed.
        /// </summary>
        private bool totalRateDirty;
        /// <summary>
        /// Guards ProcessingRate writes together with the dirty flag, and the recomputation in
        /// HiddenContentTotalRate.
        /// </summary>
        private readonly object lockTotalRate;
        /// <summary>
        /// Taken when resources are added, or the list is cleared, in StartParceContents and in the
        /// recall paths.
        /// </summary>
        private readonly object lockLoadingContents;
        /// <summary>
        /// Resources of the message keyed by GetKey as "Index|Link"; a resource already present
        /// keeps its entry and state when StartParceContents runs again.
        /// </summary>
        private readonly Dictionary<string, RdResource> resourceContents;

        private static ILogger Logger
        {
            // Created on first use and shared by all managers through the static field.
            get { return logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger("Download"))); }
        }

        /// <summary>
        /// Получает менеджер с переданным ключом.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <returns>Экземпляр менеджера или null, если менеджер не найден.</returns>
        internal static IContentManager Get(ResourceKey key)
        {
            IContentManager result;
            if (managers.TryGetValue(key, out result))
            {
                // State label used only for the debug log; IsComplete wins over IsProcessing, and
                // anything else is logged as IsPartialComplete.
                var state = result.IsComplete ? "IsComplete" : result.IsProcessing ? "IsProcessing" : "IsPartialComplete";
                Logger.Debug($"Get({key}) State:{state}");
                return result;
            }

            return null;
        }

        /// <summary>
        /// Получает или создаёт менеджера с переданным ключом.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <param name="content">Источник контента ресурса.</param>
        /// <returns>Экземпляр менеджера.</returns>
        internal static IContentManager GetOrCreate(ResourceKey key, EmailAddress senderEmail, ICryptocontent content)
        {
            // Returns the registered manager when one exists, so the senderEmail and content
            // passed on later calls for that key are not used.
            var result = Get(key);
            if (result == null)
            {
                Logger.Info($"Create({key})");
                result = new DownloadContentManager(key, senderEmail, content);
                // The constructor has already put the new manager into the add-in's updatable list
                // before it is registered here.
                managers.TryAdd(key, result);
            }

            return result;
        }

        /// <summary>
        /// Удаляет (выгружает) менеджер по ключу.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        internal static void Remove(ResourceKey key)
        {
            IContentManager mngr;
            // The key is removed before disposing; Dispose then finds it gone, so its own
            // TryRemove does nothing.
            if (managers.TryRemove(key, out mngr))
            {
                mngr.Dispose();
            }
        }

        /// <summary>
        /// Проверяет является ли отправитель контакта.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <returns>True если пользователь отправитель, иначе - false.</returns>
        internal static bool CheckSender(ResourceKey key)
        {
            IContentManager manager;
            // False both for an unknown key and for a manager whose IsSender is false.
            return managers.TryGetValue(key, out manager) && manager.IsSender;
        }

        /// <summary>
        /// Проверяет завершение скачивания скрытого контента.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <returns>True если скачен, иначе - false.</returns>
        internal static bool CheckCompleteHiddens(ResourceKey key)
        {
            IContentManager manager;
            // False for an unknown key; for a known one IsCompleteHiddens is also false while the
            // manager has no resources.
            return managers.TryGetValue(key, out manager) && manager.IsCompleteHiddens;
        }

        /// <summary>
        /// Проверяет завершение скачивания контента.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <returns>True если завершено, иначе - false.</returns>
        internal static bool CheckComplete(ResourceKey key)
        {
            IContentManager manager;
            return managers.TryGetValue(key, out manager) && manager.IsComplete;
        }

        /// <summary>
        /// Получает ограничения контайнера с переданным ключом.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <returns>Ограничения контйнера или RestrictionEnum.reNone если контент не найден.</returns>
        internal static RestrictionsEnum GetRestrictions(ResourceKey key)
        {
            IContentManager mngr;
            if (managers.TryGetValue(key, out mngr))
            {
                // A manager with no preloaded content reports Undeined.
                return mngr.Cryptocontent?.Restrictions ?? RestrictionsEnum.Undeined;
            }

            return RestrictionsEnum.Undeined;
        }

        /// <summary>
        /// Очищает все ключи, связанные с определённым клиентом.
        /// </summary>
        /// <param name="client">Клиенте, связанные с ключами.</param>
        internal static void ClearLinks(IClientKey client)
        {
            Logger.Info($"Clear links({client})");
            // Keys are copied into a list first, then each matching key goes through Remove, which
            // disposes its manager and deletes its temporary files.
            managers.Keys.Where(k => k.Client.EqualTo(client)).ToList().ForEach(Remove);
        }

        /// <summary>
        /// Очищает все ссылки.
        /// </summary>
        internal static void Clear()
        {
            Logger.Debug("Clear links");
            // Each Dispose also removes its manager from the registry; the Clear below drops
            // whatever entries remain.
            managers.Values.ToList().ForEach(m => m.Dispose());

            managers.Clear();
        }

        public static string GetInfo()
        {
            var info = new StringBuilder($"DownloadManagers: [{managers.Count}] {{");
            // The cast holds because only GetOrCreate adds entries, and it adds instances of this
            // class.
            managers.ToList().ForEach(m => info.Append($"{Environment.NewLine}    [{m.Key}]({((DownloadContentManager)m.Value).GetObjectInfo()}),"));
            info.Append("}" + Environment.NewLine);
            return info.ToString();
        }

        private static string GetKey(RdResource resource)
        {
            // Example: a resource with Index 3 gets "3|" followed by the link's string form, so
            // two entries sharing a link stay apart by index.
            return $"{resource.Index}|{resource.Link}";
        }

        private static decimal AutodownloadMaxBytes
        {
            // Compared with resource Size in StartParceContents; hidden content is not held to
            // this cut-off.
            get { return CommonExtensions.GetAutodownloadValue(); }
        }

        private static long SizeLimitTransferAsFile
        {
            // Converts the megabyte setting to bytes; for example 10 gives 10 * 1024 * 1024 =
            // 10485760, and a resource larger than that is downloaded to a file instead of into
            // memory.
            get { return (long)(SettingsManager.LimitMb_TransferAsFile * 1024 * 1024); }
        }

        #region IContentInfo

        ResourceKey IContentManager.ResourceKey
        {
            get { return resourceKey; }
        }

        float IContentManager.HiddenContentTotalRate
        {
            get
            {
                // The flag is tested again under the lock so two readers don't both recompute, and
                // the progress handlers that set the flag under the same lock cannot interleave
                // with the sum.
                if (totalRateDirty)
                {
                    lock (lockTotalRate)
                    {
                        if (totalRateDirty)
                        {
                            double totalSize = 0;
                            double downloadedSize = 0;
                            // Body entries are skipped, and only Downloading or Actual resources
                            // count; New, Stored or Fail ones add nothing.
                            resourceContents.Values.ToList().ForEach(r =>
                            {
                                if (r.IsBody)
                                {
                                    return;
                                }

                                switch (r.State)
                                {
                                    case ResourceStatusEnum.rseDownloading:
                                    case ResourceStatusEnum.rseActual:
                                        totalSize += r.Size;
                                        downloadedSize += r.Size * r.ProcessingRate;
                                        break;
                                }
                            });

                            // Example: resources of 100 and 300 bytes at rates 1.0 and 0.5 give
                            // 100 + 150 = 250 of 400, so the rate is 0.625. With no counted bytes
                            // the rate is reported as 1.
                            if (totalSize > 0)
                            {
                                totalRate = (float)(downloadedSize / totalSize);
                            }
                            else
                            {
                                totalRate = 1f;
                            }

                            totalRateDirty = false;
                        }
                    }
                }

                return totalRate;
            }
        }

        bool IContentManager.IsCompleteHiddens
        {
            get
            {
                // No resources (before StartParceContents or after a recall clears them) gives
                // false; resources with none hidden give true; otherwise every hidden one must be
                // Actual.
                if (resourceContents.Any())
                {
                    if (resourceContents.Any(r => r.Value.IsHidden))
                    {
                        return resourceContents.All(r => !r.Value.IsHidden || r.Value.State == ResourceStatusEnum.rseActual);
                    }

                    return true;
                }

                return false;
            }
        }

        bool IContentManager.IsComplete
        {
            get
            {
                if (resourceContents.Any())
                {
                    // Every resource, body and attachments included, must be Actual; an empty list
                    // gives false.
                    return resourceContents.All(r => r.Value.State == ResourceStatusEnum.rseActual);
                }

                return false;
            }
        }

        bool IContentManager.IsProcessing
        {
            get
            {
                // True when any resource is in the Downloading state, which StartDownloadResource
                // sets once a request has been sent.
                return resourceContents.Any(r => r.Value.State == ResourceStatusEnum.rseDownloading);
            }
        }

        ICryptocontent IContentManager.Cryptocontent
        {
            get { return preloadedContent; }
        }

        /// <summary>
        /// True when the sender address equals the account of the key's client.
        /// </summary>
        bool IContent.IsSender => senderEmail == resourceKey.Client?.Account;

        public event EventHandler ContentProcessing;
        public event EventHandler<EventArgs<ICryptocontent>> ContentDownloadComplete;
        public event EventHandler<EventArgs<RdResource>> ResourceDownloadComplete;

        #endregion

        public event EventHandler<EventArgs<StealthLink, ResourceStatusInfo>> ResourceStatusUpdate;

        RdResource IContent.GetResource(string key)
        {
            // Lookup goes from most to least specific: the resource's own key, then the key parsed
            // as a StealthLink, then the FindResource extension over all values.
            var resource = resourceContents.Values.FirstOrDefault(r => r.GetKey() == key);

            if (resource == null)
            {
                // A key that doesn't form a valid link skips this step.
                var link = (StealthLink)key;
                if (link.IsValid)
                {
                    resource = resourceContents.Values.FirstOrDefault(r => r.Link == link);
                }
            }

            if (resource == null)
            {
                resource = resourceContents.Values.FindResource(key);
            }

            if (resource == null)
            {
                Logger.Warn("Resource for key:" + key + " not found.");
                return null;
            }

            // Refresh content from current containers.
            if (resource.Content == null && FilesHelper.FileExistsFast(resource.FileName) == false)
            {
                // Runs only when the resource has neither in-memory bytes nor an existing file: a
                // Buffer container supplies the bytes and a File container supplies the path the
                // download was written to.
                ICryptocontent content;
                if (contentsByLinks.TryGetValue(resource.Link, out content))
                {
                    switch (content.Type)
                    {
                        case CryptocontentTypeEnum.Buffer:
                            resource.Content = content.Content;
                            break;

                        case CryptocontentTypeEnum.File:
                            resource.FileName = content.FilePath;
                            break;
                    }
                }
            }

            return resource;
        }

        ICryptocontent IContentManager.GetBodyContent()
        {
            ICryptocontent result = null;

            // Only the first body resource is used; if there is none, or its HTML text decodes to
            // null, the preloaded container itself is returned.
            var models = resourceContents.Values.Where(r => r.IsBody);
            var resource = models.FirstOrDefault();
            if (resource != null)
            {
                var buf = resource.GetBodyHtmlText().DecodeBytes();
                if (buf != null)
                {
                    // The new container takes the preloaded container's restrictions, so the body
                    // keeps the same limits as the message.
                    result = buf.CreateCryptocontent(preloadedContent.Restrictions);
                }
            }

            return result ?? preloadedContent;
        }

        IEnumerable<RdResource> IContentManager.GetResources()
        {
            // Only entries whose IsAttachment is true are listed.
            return resourceContents.Where(c => c.Value.IsAttachment).Select(c => c.Value);
        }

        void IContentManager.StartParceContent(string key)
        {
            // Resolves the key as GetResource does, including refreshing its content; an unknown
            // key starts nothing.
            var resource = ((IContent)this).GetResource(key);
            if (resource != null)
            {
                StartDownloadResource(resource);
            }
        }

        void IContentManager.StartParceContents()
        {
            // A recalled message seen by a non-sender isn't parsed: one status update for the
            // message link reports Actual, and no resource is loaded or downloaded.
            if (((IContentManager)this).Cryptocontent.RecalledDate.HasValue && ((IContent)this).IsSender == false)
            {
                ResourceStatusUpdate?.Invoke(this, EventArgsExt.Create(resourceKey.Link, new ResourceStatusInfo()
                {
                    Status = ResourceStatusEnum.rseActual,
                }));

                return;
            }

            // A parse failure and an empty list both land in the branch below.
            var resources = preloadedContent.ReadAsText().XmlDeserialize<List<RdResource>>(Logger);

            // empty или ошибка
            if (resources == null || resources.Any() == false)
            {
                // отправляем исходный контент, будет выведено как есть
                lock (lockLoadingContents)
                {
                    // Resources from an earlier run are dropped, so IsComplete and
                    // IsCompleteHiddens then report false for this message.
                    resourceContents.Clear();

                    ContentDownloadComplete?.Invoke(this, EventArgsExt.Create(preloadedContent));
                }
                return;
            }

            // Existing entries win: a resource whose key is already present keeps its state,
            // content and error from the earlier run.
            resources.ForEach(r =>
            {
                string key = GetKey(r);
                lock (lockLoadingContents)
                {
                    if (resourceContents.ContainsKey(key) == false)
                    {
                        resourceContents.Add(key, r);
                    }
                }
            });

            // Only New resources are prepared. A link already in contentsByLinks reuses that
            // container; otherwise inline Base64 is decoded (the body through DecodeBytes, others
            // as plain Base64), a zero Size gives an empty array, and anything else becomes Stored
            // with no bytes, to be fetched later.
            resourceContents.Values.Where(r => r.State == ResourceStatusEnum.rseNew).ToList().ForEach(r =>
            {
                ICryptocontent content = null;
                if (r.Link.IsValid && contentsByLinks.TryGetValue(r.Link, out content))
                {
                    r.Cryptocontent = content;
                }
                else
                {
                    // обнуляем текущий контент, т.к. используем загруженный из сохранённого сообщения.
                    byte[] buf = null;
                    if (r.Base64 != null)
                    {
                        if (r.IsBody)
                        {
                            buf = r.Base64.DecodeBytes();
                        }
                        else
                        {
                            buf = Convert.FromBase64String(r.Base64);
                        }
                    }
                    else if (r.Size == 0)
                    {
                        buf = new byte[0];
                    }

                    r.Content = buf;
                    // Example: an attachment with Base64 data becomes Actual at once; one with
                    // Size 500 and no Base64 becomes Stored and is a download candidate below.
                    r.State = buf == null ? ResourceStatusEnum.rseStored : ResourceStatusEnum.rseActual;
                }
            });

            // Picks download candidates. The tests run in order, so an oversized resource with an
            // invalid link stays Stored instead of being marked Fail, and a link already in
            // contentsByLinks is not downloaded twice.
            resourceContents
                .Select(c => c.Value)
                .Where(rc =>
                {
                    // Уже загружено.
                    if (rc.State == ResourceStatusEnum.rseActual)
                    {
                        return false;
                    }

                    // Отсечка по размеру.
                    if (rc.Size > AutodownloadMaxBytes && rc.Type != ResourceTypeEnum.rrteHiddenContent)
                    {
                        return false;
                    }

                    if (rc.Link.IsValid == false)
                    {
                        rc.State = ResourceStatusEnum.rseFail;
                        return false;
                    }

                    if (contentsByLinks.ContainsKey(rc.Link))
                    {
                        return false;
                    }

                    // Fail and Downloading resources are not restarted here.
                    return rc.State == ResourceStatusEnum.rseStored;
                }).ToList().ForEach(c => StartDownloadResource(c));


            //Invoke result
            resourceContents
                .Select(r => r.Value)
                .Where(rc => rc.Content != null)
                .ToList()
                .ForEach(rc =>
                {
                    // Raised for every resource that already has bytes, such as inline Base64
                    // data, so listeners see them without waiting for a download.
                    var args = EventArgsExt.Create(rc);
                    ResourceDownloadComplete?.Invoke(this, args);
                });

            // Runs after the downloads start, so resources whose request was sent are Downloading
            // and are skipped; what is left Stored with a valid link, such as oversized
            // attachments, gets a server status query answered in Resource_GetStatus.
            resourceContents
                .Where(rc => rc.Value.Link.IsValid && rc.Value.State == ResourceStatusEnum.rseStored)
                .ToList()
                .ForEach(rc => StartDefineStatus(rc.Value.Link));
        }

        void IContentManager.CancelProcessing()
        {
        }

        #region life

        private DownloadContentManager(ResourceKey resourceKey, EmailAddress senderEmail, ICryptocontent content)
        {
            lockTotalRate = new object();
            lockLoadingContents = new object();

            this.resourceKey = resourceKey;
            this.senderEmail = senderEmail;
            preloadedContent = content;
            resourceContents = new Dictionary<string, RdResource>();
            contentsByLinks = new ConcurrentDictionary<StealthLink, ICryptocontent>();


            // Joining the list here means a manager built by GetOrCreate is in it even before it
            // enters the registry; only a disposing Dispose takes it out.
            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        /// <summary>
        /// Выгружает ресурсы из памяти.
        /// </summary>
        /// <param name="disposing">Ручная выгрузка.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here; isDisposed is set only on the disposing path.
            if (isDisposed)
            {
                return;
            }

            // The finalizer path releases nothing: list removal, registry removal and file
            // deletion all run only for an explicit Dispose.
            if (disposing)
            {
                Globals.ThisAddIn.UpdatableList.Remove(this);

                IContentManager mngr;
                // Covers managers disposed directly rather than through Remove or Clear; when
                // Remove already took the key this finds nothing.
                managers.TryRemove(resourceKey, out mngr);

                // Deletes temporary files of File containers before the map is cleared.
                ClearContentsByLinks();

                // Set before the fields are cleared; download callbacks that check it stop
                // updating this manager.
                isDisposed = true;

                preloadedContent = null;
                resourceContents.Clear();
            }
        }

        /// <summary>
        /// Выгружает ресурсы из памяти.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Финализирует объект.
        /// </summary>
        ~DownloadContentManager()
        {
            Dispose(disposing: false);
        }
        #endregion

        void IResourceDestroyListener.Destroy(ResourceKey key, DateTime destroyDate)
        {
            // Email-адреса не совпадают (на всяких случай - уже проверяется)
            if (!key.Client.EqualTo(resourceKey.Client))
            {
                return;
            }

            // SetRecalled decides whether the link is the message itself or one of its resources.
            SetRecalled(key.Link, destroyDate);
        }

        internal void SetRecalled(StealthLink link, DateTime recalledDate)
        {
            // A link matching no resource counts as a recall of the whole message only when it
            // equals the message link; any other unknown link is ignored.
            var model= resourceContents.Values.FirstOrDefault(r => r.Link == link);

            // Если не тот ресурс то выходим (ресурсы создаются асинхронно)
            if (model == null)
            {
                if (resourceKey.Link != link)
                {
                    return;
                }
            }

            // Если удалённый ресурс не отправитель, то удаление не применяем.
            var setRecall = ((IContent)this).IsSender == false;

            // Whole-message recall: the preloaded container is marked with the date, and for a
            // non-sender every resource and every temporary file is dropped, so IsComplete then
            // reports false.
            if (model == null)
            {
                preloadedContent.SetRecalled(recalledDate, setRecall);

                if (setRecall)
                {
                    lock (lockLoadingContents)
                    {
                        resourceContents.Clear();

                        ClearContentsByLinks();
                    }
                }
            }
            else
            {
                // Resource-level recall: the flag is always set, but the not-found error and the
                // emptied content apply only for a non-sender.
                model.IsRecalled = true;

                if (setRecall)
                {
                    model.Error = ResultsEnum.Err_ResourceNotFound.CreateError();
                    model.Content = null;
                }

                // Listeners get the resource's current state together with a recall date.
                ResourceStatusUpdate?.Invoke(this, EventArgsExt.Create(link, new ResourceStatusInfo()
                {
                    Status = model.State,
                    RecalledDate = DateTime.Now,
                }));
            }
        }

        private void Resource_GetStatus(StealthLink link, IResult<ResourceStatusInfo> result)
        {
            // Reply to StartDefineStatus. The lookup and the message-link test match SetRecalled:
            // an unknown link other than the message link is dropped without an event.
            var model = resourceContents.Values.FirstOrDefault(r => r.Link == link);

            // Если не тот ресурс то выходим (ресурсы создаются асинхронно)
            if (model == null)
            {
                if (resourceKey.Link != link)
                {
                    return;
                }
            }

            // Если удалённый ресурс не отправитель, то удаление не применяем.
            var setRecall = ((IContent)this).IsSender == false;

            // For the message link only a successful reply with a recall date has an effect, and
            // no status event is raised on this path.
            if (model == null)
            {
                if (result.IsError() == false)
                {
                    if (result.Value.RecalledDate != null)
                    {
                        preloadedContent.SetRecalled(result.Value.RecalledDate.Value, setRecall);

                        if (setRecall)
                        {
                            lock (lockLoadingContents)
                            {
                                resourceContents.Clear();

                                ClearContentsByLinks();
                            }
                        }
                    }
                }

                return;
            }
            else if (result.IsError())
            {
                // A recalled-error reply is dropped without touching the model or raising an
                // event; any other error is stored on the model and reported below.
                if (ResultsEnum.Err_Recalled.IsEqual(result.ErrorCode))
                {
                    return;
                }

                model.Error = result;
            }
            else
            {
                // A reported New status never overwrites the local state; any other differing
                // status replaces it.
                if (result.Value.Status != ResourceStatusEnum.rseNew && model.State != result.Value.Status)
                {
                    model.State = result.Value.Status;
                }

                // Example: a reply of Fail sets an Err_Failed error even if the state was already
                // Fail; a reply with a recall date marks the resource recalled and, for a
                // non-sender, clears its content.
                if (model.State == ResourceStatusEnum.rseFail)
                {
                    model.Error = ResultsEnum.Err_Failed.CreateError();
                }
                else if (result.Value.RecalledDate != null)
                {
                    model.IsRecalled = true;

                    if (((IContent)this).IsSender == false)
                    {
                        model.Error = ResultsEnum.Err_ResourceNotFound.CreateError();
                        model.Content = null;
                    }
                }
            }

            // Raised for every resource-level reply that got past the checks above, carrying the
            // server's status info.
            ResourceStatusUpdate?.Invoke(this, EventArgsExt.Create(link, result.Value));
        }

        /// <summary>
        /// Обработчик уведомления обработки данных ресурса.
        /// </summary>
        /// <param name="sender">Отправитель события.</param>
        /// <param name="processing">Состояние обработки данных ресурса.</param>
        private void contentManager_DownloadProcessing(RdResource sender, DownloadProcessing processing)
        {
            // Progress that arrives after disposal is dropped.
            if (isDisposed)
            {
                return;
            }

            var resource = sender;
            // The rate is written, and the cache marked dirty, only when it changed, under the
            // same lock the total-rate getter uses.
            var rate = processing.AsPercent();
            if (resource.ProcessingRate != rate)
            {
                lock (lockTotalRate)
                {
                    resource.ProcessingRate = rate;
                    totalRateDirty = true;
                }
            }

            // Raised on every progress callback, whether or not the rate changed.
            ContentProcessing?.Invoke(this, EventArgsExt.Create(resource, processing));
        }

        /// <summary>
        /// Обработчик события завершения загрузки данных ресурсов.
        /// </summary>
        /// <param name="sender">Отправитель события.</param>
        /// <param name="result">Результат загрузки.</param>
        private void contentManager_ContentDownloadComplete(RdResource sender, IResult<ICryptocontent> result)
        {
            if (isDisposed)
            {
                return;
            }

            var resource = sender;
            // A finished download counts as fully processed for the total rate, whether it
            // succeeded or failed.
            if (resource.ProcessingRate != 1.0)
            {
                lock (lockTotalRate)
                {
                    resource.ProcessingRate = 1.0;
                    totalRateDirty = true;
                }
            }

            ICryptocontent content = null;
            if (result.IsError())
            {
                // The failed start-time container is dropped, so GetResource no longer takes bytes
                // or a path from it.
                contentsByLinks.TryRemove(resource.Link, out content);

                resource.Error = result;

                var enmCode = ResultsEnum.UNDEFINED;
                TypesExt.TryParseResult(result.ErrorCode, out enmCode);
                // A not-found code marks the resource recalled and leaves its state as is;
                // Err_Failed hands over to a server status query and raises no event now, since
                // contentManager_ResourceStatusGet raises it later; any other code marks the
                // resource Fail.
                switch (enmCode)
                {
                    case ResultsEnum.Err_ResourceNotFound:
                        resource.IsRecalled = true;
                        break;

                    case ResultsEnum.Err_Failed:
                        StartResourceStatusGet(resource);
                        return;

                    default:
                        resource.State = ResourceStatusEnum.rseFail;
                        break;
                }
            }
            else
            {
                content = result.Value;
            }

            var errorInfo = $", {(result.IsError() ? "error" : "result")}:{result}";
            Logger.Info($"DownloadComplete({resource.Link}{errorInfo})");
            if (result.IsError() == false)
            {
                // The downloaded container replaces the one registered by StartDownloadResource
                // when the request was sent.
                contentsByLinks.AddOrUpdate(resource.Link, content, (StealthLink link, ICryptocontent oldContent) => content);
                resource.Cryptocontent = content;
            }

            var argsContentDownloadComplete = EventArgsExt.Create(resource);
            // Raised for success and for every error except Err_Failed.
            ResourceDownloadComplete?.Invoke(this, argsContentDownloadComplete);
        }

        /// <summary>
        /// Обработчик события завершения загрузки данных ресурсов.
        /// </summary>
        /// <param name="sender">Отправитель события.</param>
        /// <param name="result">Результат загрузки.</param>
        private void contentManager_ResourceStatusGet(RdResource sender, IResult<ResourceStatusInfo> result)
        {
            // Reply to StartResourceStatusGet, which runs after a download ended with Err_Failed.
            var errorInfo = ", casue:" + MessageHelper.GetMessage(result);
            Logger.Info($"<- GetResourceState({sender.Link}{errorInfo})");
            // A recalled resource gets a not-found error; its state still comes from the reply, or
            // is Fail when the query itself failed.
            if (sender.IsRecalled)
            {
                sender.Error = ResultsEnum.Err_ResourceNotFound.CreateError();
            }

            sender.State = result.IsError() ? ResourceStatusEnum.rseFail : result.Value.Status;

            var argsContentDownloadComplete = EventArgsExt.Create(sender);
            ResourceDownloadComplete?.Invoke(this, argsContentDownloadComplete);
        }

        private string GetObjectInfo()
        {
            var buf = new StringBuilder();
            // Diagnostic text for GetInfo: the preloaded container and the resource count.
            buf.AppendLine($"    Preloaded:{preloadedContent}");
            buf.AppendLine($"    Resources[{resourceContents.Count}]");
            return buf.ToString();
        }

        /// <summary>
        /// Стартует скачивание данных ресурса.
        /// </summary>
        private void StartDownloadResource(RdResource resource)
        {
            Logger.Info($"DownloadStart({resource.Link}, size:{resource.Size})");

            // The restriction check uses the file name's extension, or the display text's when the
            // name has none, upper-cased before matching the restricted list.
            var ext = Path.GetExtension(resource.FileName);
            if (string.IsNullOrEmpty(ext))
            {
                ext = Path.GetExtension(resource.DisplayText);
            }
            if (MessageHelper.GetRestrictedFiles().Contains(ext.ToUpper()))
            {
                var res = "FAIL_RESOURCE_RESTRICTED_TYPE".CreateError<string>();
                // A restricted type never reaches the client: the error goes straight through the
                // completion handler, which records it and raises ResourceDownloadComplete.
                contentManager_ContentDownloadComplete(resource, res.Cast<ICryptocontent>());
                return;
            }

            KeyValuePair<IAccountInfo, IRdClient> pair;
            // Without a registered client for this key nothing is sent and the resource keeps its
            // state, so a Stored one can be picked again on the next StartParceContents pass.
            if (Globals.ThisAddIn.Clients.TryGetValue((ClientKey)resourceKey.Client.GetKey(), out pair))
            {
                // Example: with a 10 MB limit a 12 MB resource is downloaded to a file path behind
                // a File container, while a 2 MB one is downloaded into memory behind a buffer
                // container.
                if (resource.Size > SizeLimitTransferAsFile)
                {
                    var path = FilesHelper.CreateResourceFilePath(resource.Link, resource.FileName);
                    var content = path.CreateCryptocontent();
                    // Registering the container before the request lets Dispose and the recall
                    // paths delete the file even if the download never completes, and stops
                    // StartParceContents from starting it twice.
                    contentsByLinks.AddOrUpdate(resource.Link, content, (StealthLink link, ICryptocontent oldContent) => content);
                    pair.Value.StartDownload(resource.Link, senderEmail, path,
                        (DownloadProcessing processing) => contentManager_DownloadProcessing(resource, processing),
                        (IResult<ICryptocontent> res) => contentManager_ContentDownloadComplete(resource, res));
                }
                else
                {
                    var content = resource.Content.CreateCryptocontent();
                    contentsByLinks.AddOrUpdate(resource.Link, content, (StealthLink link, ICryptocontent oldContent) => content);
                    pair.Value.StartDownload(resource.Link, senderEmail,
                        (DownloadProcessing processing) => contentManager_DownloadProcessing(resource, processing),
                        (IResult<ICryptocontent> res) => contentManager_ContentDownloadComplete(resource, res));
                }

                // Set after the request is sent; StartParceContents relies on this state to leave
                // the resource out of its status queries.
                resource.State = ResourceStatusEnum.rseDownloading;
            }
        }

        /// <summary>
        /// Определяет состояние контента.
        /// </summary>
        private void StartDefineStatus(StealthLink link)
        {
            // Replies go to Resource_GetStatus, which handles both the message link and resource
            // links; without a registered client no query is sent.
            var key = (ClientKey)resourceKey.Client.GetKey();
            KeyValuePair<IAccountInfo, IRdClient> pair;
            if (Globals.ThisAddIn.Clients.TryGetValue(key, out pair))
            {
                pair.Value.GetResourceStatus(link, (IResult<ResourceStatusInfo> res) => Resource_GetStatus(link, res));
            }
        }

        /// <summary>
        /// Стартует определение состояния ресурса.
        /// </summary>
        private void StartResourceStatusGet(RdResource resource)
        {
            var key = (ClientKey)resourceKey.Client.GetKey();
            KeyValuePair<IAccountInfo, IRdClient> pair;
            if (Globals.ThisAddIn.Clients.TryGetValue(key, out pair))
            {
                // Replies go to contentManager_ResourceStatusGet for this resource; the immediate
                // return value is only logged.
                var result = pair.Value.GetResourceStatus(resource.Link, (IResult<ResourceStatusInfo> res) => contentManager_ResourceStatusGet(resource, res));
                Logger.Info($"-> GetResourceState({resource.Link}) > {result}");
            }
        }

        private void ClearContentsByLinks()
        {
            // Files of File containers are deleted first, and only when they exist; buffer
            // containers are simply dropped with the map.
            contentsByLinks.Values.ToList().ForEach(c =>
            {
                if (c.Type == CryptocontentTypeEnum.File)
                {
                    if (FilesHelper.FileExistsFast(c.FilePath))
                    {
                        File.Delete(c.FilePath);
                    }
                }
            });
            contentsByLinks.Clear();
        }

        private static ILogger logger = null;
        private static readonly ConcurrentDictionary<ResourceKey, IContentManager> managers = new ConcurrentDictionary<ResourceKey, IContentManager>();
    }
}
