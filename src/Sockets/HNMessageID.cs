/*
 * An identifier made of a main ID and an assistant ID. Equality compares both fields, and the hash
 * combines them.
 */
namespace Sockets
{
    public class HNMessageID
    {
        public uint MainID;
        public uint AssistantID;
        public HNMessageID(uint mainid,uint assistantid)
        {
            MainID = mainid;
            AssistantID = assistantid; 
        }

        public override bool Equals(object obj)
        {
            if (obj is HNMessageID)
            {
                HNMessageID id = (HNMessageID)obj;
                if (this.MainID == id.MainID && this.AssistantID == id.AssistantID) return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int i = (int)MainID;
            int j = (int)AssistantID;
            // For MainID 1 and AssistantID 2 this gives 102. (1,0) and (0,100) both give 100,
            // which only causes collisions because Equals still tells them apart.
            return i * 100 + j;
        }

        public override string ToString()
        {
            return string.Format("MainID:{0};AssistantID:{1}", MainID, AssistantID);
        }
    }
}
