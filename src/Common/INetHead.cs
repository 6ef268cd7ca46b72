/*
 * Read-only header fields of a message: IDs, handle code, reserve word and sizes.
 */
namespace Common
{
    public interface INetHead
    {
        uint MainID { get; }
        uint AssID { get; }
        uint HandleCode { get; }
        uint Reserve { get; }
        int MessageSize { get; }
        int HeadSize { get; }
    }
}
