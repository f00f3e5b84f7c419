/*
 * Opaque value types that only reserve a fixed number of bytes for native objects, so managed code
 * can hold or copy them by value without seeing their contents. Each struct has sequential layout,
 * an explicit Size and one private field. None has members or an access modifier, so all are
 * internal to the assembly.
 */
namespace std
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The long covers 8 of the 24 bytes, and Size pads the other 16. The fifteen blocks A to O
    /// share this exact shape, but as distinct types none can be assigned to another.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24A
    {
        /// <summary>
        /// Private and never read or written here; Size, not this field, sets the struct's length.
        /// </summary>
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24B
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24C
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24D
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24E
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24F
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24G
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24H
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24I
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24J
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24K
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24L
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24M
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24N
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    struct StdBlock24O
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Same pattern at 120 bytes. UnsafeValueType marks the type as holding a buffer that can
    /// overrun, so the runtime may add overrun checks for it; the 24-byte blocks do not request
    /// these checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 120)]
    [UnsafeValueType]
    [NativeCppClass]
    struct LargeStdBlock120
    {
        long __PrivateImplementationDetails__;
    }

    namespace pmr
    {
        /// <summary>
        /// Size equals the lone long's 8 bytes, so this block has no padding at all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [NativeCppClass]
        struct memory_resource
        {
            long __PrivateImplementationDetails__;
        }
    }
}
