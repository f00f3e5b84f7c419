namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The MsoTriState enumeration.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// The mso true.
        /// </summary>
        msoTrue = -1,

        /// <summary>
        /// The mso false.
        /// </summary>
        msoFalse = 0,

        /// <summary>
        /// The mso c true.
        /// </summary>
        msoCTrue = 1,

        /// <summary>
        /// The mso tri state toggle.
        /// </summary>
        msoTriStateToggle = -3,

        /// <summary>
        /// The mso tri state mixed.
        /// </summary>
        msoTriStateMixed = -2
    }
}
