/*
 * Builds and parses network packets that are a serialized NetMessageHead followed by an optional
 * payload. Every CreatPackage overload fills a head and ends by storing the whole packet in
 * _object and the head in Header. All but the header-only overload pass through the byte-array
 * form, which also keeps the payload. ParsePackage goes the other way: it reads the head from the
 * front of a received buffer and splits off the payload. The ID properties read the stored Header,
 * so they reflect whichever of these calls ran last.
 */
using System;
using Tools;


namespace Common
{
    public class ProtocolPackage:IProtocol, INetHead
    {
        private byte[] _object;
        private NetMessageHead Header;
        private byte[] data;

        /// <summary>
        /// Stores the raw bytes only. Header and data stay unset until ParsePackage or CreatPackage
        /// runs.
        /// </summary>
        public ProtocolPackage(byte[] datas)
        {
            this._object = datas;
        }
        public ProtocolPackage()
        { 
        }
        public void CreatPackage(uint bMainID, uint bAssistantID, uint bHandleCode
            , uint inbReserve, object structobj)
        {
            NetMessageHead nhead = new NetMessageHead();
            nhead.bMainID = bMainID;
            nhead.bAssistantID = bAssistantID;
            nhead.bHandleCode = bHandleCode;
            nhead.inbReserve = inbReserve;

            this.CreatPackage(nhead, structobj);
        }
        public void CreatPackage(uint bMainID, uint bAssistantID, uint bHandleCode
            , uint inbReserve, byte[] structobj)
        {
            NetMessageHead nhead = new NetMessageHead();
            nhead.bMainID = bMainID;
            nhead.bAssistantID = bAssistantID;
            nhead.bHandleCode = bHandleCode;
            nhead.inbReserve = inbReserve;

            this.CreatPackage(nhead, structobj);
        }
        public void CreatPackage(uint bMainID, uint bAssistantID, uint bHandleCode
            , uint inbReserve)
        {
            NetMessageHead head = new NetMessageHead();
            head.bMainID = bMainID;
            head.bAssistantID = bAssistantID;
            head.bHandleCode = bHandleCode;
            head.inbReserve = inbReserve;
            // The message size is set to the head size alone, because no payload follows.
            int wHeadSize = HNNetToolKit.Instance.ObjectSize(head.GetType());
            head.uMessageSize = (uint)wHeadSize;
            this._object = HNNetToolKit.Instance.StructToBytes(head);
            this.Header = head;
        }

        public void CreatPackage(NetMessageHead head, object structobj)
        {
            // The object is serialized by HNNetToolKit, so it must be a type that StructToBytes
            // accepts.
            byte[] data = Tools.HNNetToolKit.Instance.StructToBytes(structobj);
            CreatPackage(head, data);
        }

        public void CreatPackage(NetMessageHead head, byte[] data)
        {
            // A null payload counts as zero length, giving a head-only packet.
            int lenData = 0;
            if (data != null)
            {
                lenData = data.Length;
            }
            int gHeadSize = this.HeadSize;
            int packsize = gHeadSize + lenData;

            // The size field is written before serializing, so the bytes on the wire carry the
            // total length. For example, with a 20-byte head and an 8-byte payload, uMessageSize
            // is 28.
            head.uMessageSize = (uint)(packsize);
            byte[] Header = Tools.HNNetToolKit.Instance.StructToBytes(head);

            byte[] pack = new byte[packsize];
            Array.Copy(Header, 0, pack, 0, gHeadSize);
            if (lenData > 0)
            {
                Array.Copy(data, 0, pack, gHeadSize, lenData);
            }

            this._object = pack;
            this.Header = head;
            this.data = data;
        }


        /// <summary>
        /// Throws NullReferenceException if no packet has been created, parsed or passed in.
        /// </summary>
        public int GetPackageSize()
        {
            return _object.Length;
        }

        public byte[] Getpackage()
        {
            return _object;
        }

        public byte[] GetData()
        {
            return data;
        }
        /// <summary>
        /// Returns -1 when there is no payload, which keeps "no payload" distinct from an empty
        /// array (length 0).
        /// </summary>
        public int GetDataSize()
        {
            byte[] data = this.GetData();
            if (data == null)
                return -1;
            return data.Length;
        }
        private NetMessageHead GetHead()
        {
            return Header;
        }

        public uint MainID
        {
            get
            {
                return Header.bMainID;
            }
        }

        public uint AssID
        {
            get
            {
                return Header.bAssistantID;
            }
        }
        public uint HandleCode
        {
            get
            {
                return this.Header.bHandleCode;
            }

        }
        public uint Reserve
        {
            get
            {
                return this.Header.inbReserve;
            }

        }
        /// <summary>
        /// The size is computed from the NetMessageHead type on every read, and CreatPackage and
        /// ParsePackage rely on it to split head from payload.
        /// </summary>
        public int HeadSize
        {
            get
            {
                return HNNetToolKit.Instance.ObjectSize(typeof(NetMessageHead));
            }
        }
        /// <summary>
        /// Returns the length of the stored bytes, not the uMessageSize field in Header.
        /// </summary>
        public int MessageSize
        {
            get
            {
                return GetPackageSize();
            }
        }

        /// <summary>
        /// indata must hold at least a full head, or the Array.Copy below throws.
        /// </summary>
        public void ParsePackage(byte[] indata)
        {
            int wPacketSize = indata.Length;
            _object = indata;
            NetMessageHead head = new NetMessageHead();
            int headlength = HNNetToolKit.Instance.ObjectSize(head.GetType());
            byte[] buff = new byte[headlength];
            Array.Copy(indata, buff, headlength);
            head = (NetMessageHead)HNNetToolKit.Instance.BytesToStruct(buff, head.GetType());
            Header = head;
            int size = (int)head.uMessageSize;
            // If the declared size differs from the buffer length, only a log line is written and
            // data is left as it was.
            if (size != wPacketSize)
            {
                string str = string.Format("坏掉数据：nhead.uMessageSize:{0}!= data lenght:{1}", size, wPacketSize);
                HNLogger.Log(str);
            }
            else
            {
                // For example, with a 20-byte head, a 30-byte buffer declaring 30 yields a 10-byte
                // payload. A head-only packet returns here without touching data.
                int packdatasize = size - headlength;
                if (packdatasize <= 0)
                    return;
                data = new byte[packdatasize];
                Array.Copy(indata, headlength, data, 0, packdatasize);
            }
        }
    }
}
