/*
 * Kinds of resource in a secured mail; rrteInvalid is -1, so the zero default is rrteBodyPlain.
 */
namespace Outlook2016AddIn.Utils
{
    public enum ResourceTypeEnum
    {
        rrteInvalid = -1,
        rrteBodyPlain,
        rrteBodyHtml,
        rrteAttachmentValue,
        rrteAttachmentReference,
        rrteAttachmentEmbedded,
        rrteHiddenContent
    }
}
