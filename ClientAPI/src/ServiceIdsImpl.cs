/*
 * Presents an SDK collection of resolve results as IServices, and formats them for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientTypes;
using xClientAPI;

namespace ClientAPI
{
    internal class ServiceIdsImpl : IServices
    {
        public IEnumerable<IService> Services { get; }
               
        public ServiceIdsImpl(eServiceIdResolveResults services)
        {
            Services = services.AsEnumerable();   
        }

        public override string ToString()
        {
            // Lists each email with its service ids, for example Services:[E1 : [S1, S2], E2 :
            // []]. Services is enumerated again on each call.
            return $"{nameof(Services)}:[{String.Join(", ", this.Services.Select(s => $"{s.Email} : [{String.Join(", ", s.UserServices.Select(us => us.ServiceId).ToArray())}]").ToArray())}]";
        }
    }
}
