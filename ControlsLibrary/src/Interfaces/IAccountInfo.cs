/*
 * A read-only account view that extends the client key and IComparable, so accounts can be
 * ordered. It adds state, settings, domain and service data, plus required and recommended
 * versions.
 */
using System;
using System.Collections.Generic;
using ClientTypes;

namespace ControlsLibrary.Interfaces
{
    public interface IAccountInfo : IClientKey, IComparable
    {
        bool IsDeleted { get; }

        IEnumerable<UserServiceDomain> UserServiceDomains { get; }

        IClientSettings Settings { get; }

        RegistrationStatusEnum RegisterState { get; }

        ClientStateEnum ClientState { get; }

        string ErrorMessage { get; }

        string PhoneHint { get; }

        AccountTypeEnum AccountType { get; }

        ServiceModeEnum ServiceMode { get; }

        AppVersion VersionRequired { get; }

        AppVersion VersionRecommended { get; }
    }
}
