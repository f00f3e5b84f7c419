/*
 * Wraps one SDK user service as an IUserService, with fields copied at construction.
 */
using System.Collections.Generic;
using ClientTypes;
using xClientAPI;

namespace ClientAPI
{
    internal class UserServiceImpl : IUserService
    {
        public string ServiceId { get; }
        public bool IsInternal { get; }
        public IEnumerable<UserServiceDomain> UserServiceDomains { get; }
        public UserServiceImpl(eUserService userService)
        {
            ServiceId = userService.ServiceId;
            // The internal flag is derived from the SDK user type, not stored directly.
            IsInternal = userService.UserType.IsInternal();
            UserServiceDomains = userService.UserServiceDomains.AsEnumerable();
        }
    }
}
