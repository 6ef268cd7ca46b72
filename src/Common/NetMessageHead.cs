using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Wire header of every packet, in NetHead's field order; five 4-byte fields marshal to 20
    /// bytes. uMessageSize counts the header and the payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NetMessageHead
    {
        public uint bMainID;
        public uint bAssistantID;
        public uint bHandleCode;
        public uint inbReserve;
        public uint uMessageSize;
    }
}
