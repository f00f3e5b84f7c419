/*
 * Wraps one SDK service-id resolve result as an IService. The constructor copies the email, the
 * converted result code and the user services.
 */
using System.Collections.Generic;
using System.Linq;
using ClientTypes;
using xClientAPI;

namespace ClientAPI
{
    internal class ServiceIdImpl : IService
    {        
        public EmailAddress Email { get; }
        public IEnumerable<IUserService> UserServices { get; }
        public GetUserServicesResultEnum Result { get; }
        
        public ServiceIdImpl(eServiceIdResolveResult service)
        {
            Email = (EmailAddress)service.Email;
            // Maps the SDK result enum onto GetUserServicesResultEnum.
            Result = service.Result.ConvertEnumTo<eUserServicesGetResult, GetUserServicesResultEnum>();
            UserServices = service.UserServices.AsEnumerable();
        }
    }
}
