/*
 * Reserves a 24-byte block with no readable fields, sized by StructLayout.
 */
namespace xClientAPI {
    using System.Runtime.InteropServices;
    
    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct eRequest {
        /// <summary>
        /// Only field; it sets alignment to a long's, while Size pads to 24 bytes.
        /// </summary>
        private long alignment;
    }
}
