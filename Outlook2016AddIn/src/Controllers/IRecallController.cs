/*
 * Contract for a pane controller, initialised with a content manager, that raises Recall and tells
 * whether the mail is recalled.
 */
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Interfaces;
using System;


namespace Outlook2016AddIn.Controllers
{
    interface IRecallController : IInitablePane<IContentManager>, IResourceDestroyListener, IDisposable
    {
        event EventHandler Recall;
        bool IsRecalled { get; }
    }
}
