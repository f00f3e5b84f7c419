/*
 * Delegate shapes for methods that take zero to four arguments and return an int.
 */
namespace ClientAPI
{
    internal delegate int StartMethodDelegate();
    internal delegate int StartMethodDelegate<A1>(A1 a1);
    internal delegate int StartMethodDelegate<A1, A2>(A1 a1, A2 a2);
    internal delegate int StartMethodDelegate<A1, A2, A3>(A1 a1, A2 a2, A3 a3);
    internal delegate int StartMethodDelegate<A1, A2, A3, A4>(A1 a1, A2 a2, A3 a3, A4 a4);
}
