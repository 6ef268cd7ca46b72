/*
 * Defines a two-integer value type whose memory layout follows declaration order.
 */
using System.Runtime.InteropServices;

namespace HNNet.Tests
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Score
    {
        public int UserID;
        public int Points;
    }
}
