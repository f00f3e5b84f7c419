/*
 * Pane for editing one user, initialised with the user and country phone codes. It validates
 * itself, exposes the edited value and takes a new user back through UpdateResult.
 */
using ClientTypes;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Outlook2016AddIn.Interfaces
{
    interface IExtUserBox : IInitablePane<User, IEnumerable<ICountryPhoneCode>>, IValidatableObject
    {
        User UserValue {get;}
        IContainer Components {get; set;}
        void UpdateResult(User newUser);
    }
}
