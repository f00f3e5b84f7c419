/*
 * Write-only flag that marks an object as deleted.
 */
namespace Outlook2016AddIn.Interfaces
{
    interface IDeletedAccessor
    {
        bool IsDeleted { set; }
    }
}
