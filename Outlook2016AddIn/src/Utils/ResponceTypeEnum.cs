/*
 * Which response a new mail is: reply, reply all or forward.
 */
namespace Outlook2016AddIn.Utils
{
    enum ResponceTypeEnum
    {
        Reply,
        ReplyAll,
        Forward
    }
}
