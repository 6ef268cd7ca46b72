/*
 * Holds the five unsigned 32-bit fields of a message header as plain get/set properties. The
 * fields carry no validation and no link to each other. HeadSize is a constant and does not read
 * any field.
 */
namespace Common
{
    public class NetHead
    {
        private uint mainId;
        private uint assId;
        private uint handleCode;
        private uint reserve;
        private uint messageSize;
        public uint MainID
        {
            set { mainId = value; }
            get { return mainId; }
        }
        public uint AssID
        {
            set { assId = value; }
            get { return assId; }
        }
        public uint HandleCode
        {
            set { handleCode = value; }
            get { return handleCode; }
        }
        public uint Reserve
        {
            set { reserve = value; }
            get { return reserve; }
        }
        public uint MessageSize
        {
            set { messageSize = value; }
            get { return messageSize; }
        }
        public uint HeadSize
        {
            get {
                    // Twenty bytes is five 4-byte uint fields: 5 × 4 = 20.
                    return 20;
                }
        }
    }
}
