/*
 * Keeps one shared controller per email resource key that tracks delivery status entries for a
 * fixed set of recipients across the email body and its visible attachments. GetController creates
 * and caches the instance on first request. Init then gives every resource a Sent entry per
 * recipient, dated at the send date, and asks the add-in to fetch real data for each resource
 * link. Fetched results and live updates arrive through the listener methods, which append entries
 * to the matching resource and raise InfosUpdated per recipient address. Dispose removes the
 * instance from both the static cache and the add-in's update list.
 */
namespace Outlook2016AddIn.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ClientTypes;
    using Outlook2016AddIn.Interfaces;
    using Outlook2016AddIn.Utils;

    using ControlsLibrary;
    using ControlsLibrary.Interfaces;

    using DeliveryInfos = ControlsLibrary.DeliveryInfos;

    /// <summary>
    /// Implements behavior for getting of email recipients status and existing count
    /// </summary>
    class DeliveryInfoController : IDeliveryInfoController
    {
        /// <summary>
        /// Raised with the failing result when a delivery-info fetch reports an error.
        /// </summary>
        public event EventHandler<IResult> OnError;

        /// <summary>
        /// Raised once per recipient address whose entries changed: SeekOrigin.End is passed for
        /// entries from a fetch result, SeekOrigin.Begin for a single live update.
        /// </summary>
        public event EventHandler<EventArgs<EmailAddress, System.IO.SeekOrigin>> InfosUpdated;

        /// <summary>
        /// Recipients tracked by this controller, keyed by address; the listener callbacks drop
        /// entries for any other address.
        /// </summary>
        readonly private Dictionary<EmailAddress, RecipientInfo> recipients;

        /// <summary>
        /// Set by Init; supplies the client key for requests and the entry to remove from the
        /// static cache on Dispose.
        /// </summary>
        ResourceKey key;

        /// <summary>
        /// Stays null until Init runs; then element 0 is the email body and the rest are
        /// attachments in the order GetResources returned them.
        /// </summary>
        List<DeliveryInfos> resources;

        bool isDisposed;

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from it leaves the dictionary
        /// unchanged.
        /// </summary>
        List<RecipientInfo> IDeliveryInfoController.Recipients => recipients.Values.ToList();

        int IDeliveryInfoController.ExistCount(EmailAddress address)
        {
            // Counts matching entries over all resources, so a recipient seeded on the body and
            // two attachments counts at least 3.
            return resources.SelectMany(ri => ri.Infos.Where(di => (EmailAddress)di.RecipientAddress == address))
                .Count();
        }

        IEnumerable<DeliveryInfos> IDeliveryInfoController.LoadAll()
        {
            return resources;
        }

        System.Collections.Generic.IEnumerable<DeliveryInfos> IDeliveryInfoController.Load(EmailAddress address, int skipCount, int loadCount)
        {
            // Returns one new DeliveryInfos per resource with the same link, type and name,
            // holding only entries whose address is not EmailAddress.Empty.
            var result = new List<DeliveryInfos>();
            foreach (var item in resources)
            {
                var itemCopy = new DeliveryInfos()
                {
                    Link = item.Link,
                    Type = item.Type,
                    Name = item.Name,
                };
                itemCopy.AddInfos(item.Infos.Where(i => (EmailAddress)i.RecipientAddress != EmailAddress.Empty));

                result.Add(itemCopy);
            }

            return result;
        }

        #region Controllers storage section

        // Stores all created controllers
        static readonly Dictionary<ResourceKey, IDeliveryInfoController> controllers = new Dictionary<ResourceKey, IDeliveryInfoController>();

        /// <summary>
        /// Returns controller for specified email/recipients. Returns existing controller if it was already created before
        /// </summary>
        /// <param name="manager">Controller holds recipients delivery status for linked resources of this email</param>
        /// <param name="recipients">Controller holds recipients delivery status only for this recipients</param>
        public static IDeliveryInfoController GetController(IContentManager manager, IEnumerable<RecipientInfo> recipients, DateTime sentDate)
        {
            // The first caller for a resource key fixes the recipients and sent date; later calls
            // with the same key return the cached controller and ignore their recipients and
            // sentDate arguments.
            if (!controllers.ContainsKey(manager.ResourceKey))
            {
                IDeliveryInfoController delInfo = new DeliveryInfoController();
                // Init runs before the controller is cached, so if it throws, nothing is stored
                // under the key.
                delInfo.Init(manager, recipients, sentDate);
                controllers.Add(manager.ResourceKey, delInfo);
            }

            return controllers[manager.ResourceKey];
        }

        public static void ReleaseControllers()
        {
            // ToList copies the values first because each Dispose removes its controller from the
            // dictionary, and removing during direct enumeration of Values would throw.
            controllers.Values.ToList().ForEach(c => c.Dispose());
            controllers.Clear();
        }
        #endregion

        /// <summary>
        /// Instances come only from GetController; the controller joins the add-in's update list
        /// here, before Init has run.
        /// </summary>
        private DeliveryInfoController()
        {
            recipients = new Dictionary<EmailAddress, RecipientInfo>();

            Globals.ThisAddIn.UpdatableList.Add(this);

        }

        public void Dispose()
        {
            // A second call returns without effect, for example when ReleaseControllers reaches a
            // controller already disposed.
            if (isDisposed)
            {
                return;
            }

            Globals.ThisAddIn.UpdatableList.Remove(this);

            // Removing the cache entry makes a later GetController for this key build a fresh
            // controller.
            controllers.Remove(key);

            recipients.Clear();

            resources.Clear();

            isDisposed = true;
        }

        /// <summary>
        /// Does nothing; all setup happens in the three-argument overload.
        /// </summary>
        void IInitablePane.Init()
        {
        }

        void IInitablePane<IContentManager, IEnumerable<RecipientInfo>, DateTime>.Init(IContentManager manager, IEnumerable<RecipientInfo> recipients, DateTime sentDate)
        {
            key = manager.ResourceKey;

            recipients.ToList().ForEach(r =>
                {
                    // When an address repeats, the first occurrence is stored as given and each
                    // later one replaces it with a new RecipientInfo copying that later item's
                    // type, address and name.
                    if (this.recipients.ContainsKey(r.Address))
                    {
                        this.recipients[r.Address] = new RecipientInfo()
                        {
                            Type = r.Type,
                            Address = r.Address,
                            Name = r.Name
                        };
                    }
                    else
                    {
                        this.recipients.Add(r.Address, r);
                    }
                });

            DeliveryInfos di = new DeliveryInfos()
            {
                Link = manager.ResourceKey.Link,
                Type = ClientTypes.ResourceTypeEnum.Email
            };
            resources = new List<DeliveryInfos> { di };

            // Hidden resources and those with invalid links get no entries and no status request.
            manager.GetResources()
                .Where(r => !r.IsHidden && r.Link.IsValid)
                .ToList()
                .ForEach(r =>
                {
                    di = new DeliveryInfos()
                    {
                        Link = r.Link,
                        Type = ClientTypes.ResourceTypeEnum.Attachment,
                        Name = r.DisplayText
                    };
                    resources.Add(di);
                });

            // Fill empty infos for requested recipients 
            resources.ForEach(r =>
            {
                List<Info> list = new List<Info>();

                // Iterates the recipients argument rather than the dictionary. For example, two
                // recipients with a body and one attachment give four seeded entries, and an
                // address listed twice gets two entries per resource.
                foreach (var item in recipients)
                {
                    var info = new Info()
                    {
                        RecipientAddress = (string)item.Address,
                        Date = sentDate,
                        Status = DeliveryStatusEnum.Sent,
                        AppType = AppTypeEnum.Outlook,
                    };
                    list.Add(info);
                }
                r.AddInfos(list);
            });

            // Get real data
            resources.ForEach(r =>
            {
                // One request per resource, pairing this controller's client with the resource
                // link; answers come back through GetDeliveryInfosResult.
                Globals.ThisAddIn.StartDeliveryInfosGet(new ResourceKey(key.Client, r.Link));
            });
        }

        #region IDeliveryInfosListener implementation

        IClientKey IDeliveryInfosListener.ClientKey => key.Client;

        void IDeliveryInfosListener.GetDeliveryInfosResult(StealthLink link, IResult<ClientTypes.DeliveryInfos> result)
        {
            // A null result is ignored without raising OnError.
            if (result == null)
            {
                return;
            }

            if (result.IsError())
            {
                OnError?.Invoke(this, result);
                return;
            }

            var infos = result.Value.Items
                .Where(i => !string.IsNullOrEmpty((string)i.Address) && recipients.ContainsKey(i.Address))
                .ToList();

            if (!infos.Any())
            {
                return;
            }

            // Results for a link not held here are dropped.
            if (resources.All(r => r.Link != link))
            {
                return;
            }

            resources
                .First(r => r.Link == link)
                .AddInfos(infos.AsInfos());

            // Grouping raises one event per address even when a result carries several items for
            // it.
            infos.GroupBy(di => di.Address).ToList()
                .ForEach(rl =>
                {
                    EventArgs<EmailAddress, System.IO.SeekOrigin> e = EventArgsExt.Create(rl.Key, System.IO.SeekOrigin.End);
                    InfosUpdated?.Invoke(this, e);
                });
        }

        void IDeliveryInfosListener.DeliveryInfoUpdate(StealthLink link, DeliveryInfo info)
        {
            // Updates for untracked addresses are dropped before the link is checked.
            if (!recipients.ContainsKey(info.Address))
            {
                return;
            }

            if (resources.All(r => r.Link != link))
            {
                return;
            }

            resources
                .First(r => r.Link == link)
                .AddInfos(new[] { info.AsInfos() });

            EventArgs<EmailAddress, System.IO.SeekOrigin> e = EventArgsExt.Create(info.Address, System.IO.SeekOrigin.Begin);
            InfosUpdated?.Invoke(this, e);
        }
        #endregion
    }
}
