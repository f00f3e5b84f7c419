/*
 * Account kind, internal or external, with Undefined as zero.
 */
namespace ControlsLibrary
{
    public enum AccountTypeEnum
    {
        Undefined = 0,
        Internal = 1,
        External = 2,
    }
}
