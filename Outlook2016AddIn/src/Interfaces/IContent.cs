/*
 * Minimal view of secured content: whether the user is its sender, and lookup of a resource by
 * key.
 */
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.Interfaces
{
    public interface IContent
    {
        bool IsSender { get; }
        RdResource GetResource(string key);
    }
}
