/*
 * Read and write access to the response info on a mail item.
 */
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.Interfaces
{
    interface IResponceMailItemProxy
    {
        ResponceInfo Info { get; set; }
    }
}
