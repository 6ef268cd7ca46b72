/*
 * Routes each received package to a handler chosen by its message ids, using three tiers: one
 * handler per main id (Kindobservers), one handler per exact main and assistant id pair
 * (SpecificObservers), and a multicast fallback (defaultProcess). broadcast tries the main id
 * first, then the exact pair, then the fallback, so a main-id handler shadows every pair handler
 * under that main id. For each key the add methods keep the first handler and ignore later ones.
 * Clear empties all three tiers and leaves the object usable. DestroySelf nulls the dictionaries,
 * after which the dictionary-based methods fail.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Sockets
{
    public class HNMessageObservers : IProcessListen, IDestroy
    {
        #region 

        Dictionary<HNMessageID, PrecessPackage> SpecificObservers = new Dictionary<HNMessageID, PrecessPackage>();

        /// <summary>
        /// Keyed by main id alone; a handler here receives every package with that main id,
        /// whatever its assistant id.
        /// </summary>
        Dictionary<uint, PrecessPackage> Kindobservers = new Dictionary<uint, PrecessPackage>();

        /// <summary>
        /// A multicast delegate: += and -= combine and remove handlers, and every combined handler
        /// runs for a package that no other tier claims.
        /// </summary>
        PrecessPackage defaultProcess = null;

        #endregion


        #region 订阅解析完成后的消息事件 IProcessListen 

        public void AddDefaultProcessEvent(PrecessPackage e)
        {
            defaultProcess += e;
        }

        public void RemoveDefaultProcessEvent(PrecessPackage e)
        {
            defaultProcess -= e;
        }

        /// <summary>
        /// Registers one handler for every assistant id under mainid. If pair handlers already
        /// exist under that main id, they only draw a warning: this handler is still added, and
        /// from then on broadcast sends those packages here instead. A second handler for the same
        /// main id is dropped silently.
        /// </summary>
        public void AddProcess(uint mainid, PrecessPackage p)
        {
            if (p == null) return ;

            if (SpecificObserversContainsMainID(mainid))
            {
                HNLogger.WarningInfo("Specific observer have this key already ==>MainID:" + mainid, "MessageObservers","AddProcess");
            }  

            if (!Kindobservers.ContainsKey(mainid))
            {
                Kindobservers.Add(mainid, p);
            }
        }

        /// <summary>
        /// Removing an unknown main id does nothing and logs nothing, unlike the pair overload.
        /// </summary>
        public void RemoveProcess(uint mainid)
        {
            if (Kindobservers.ContainsKey(mainid))
            {
                Kindobservers.Remove(mainid);
            }

        }

        public void AddProcess(uint mainid, uint assid, PrecessPackage p)
        {
            HNMessageID id = new HNMessageID(mainid, assid);
            AddProcess(id, p);      
        }

        /// <summary>
        /// Refuses a null handler. It also refuses a pair whose main id already has a main-id
        /// handler, since broadcast checks that tier first and the pair handler could never be
        /// reached. A pair that is already registered is refused too. Each refusal only logs a
        /// warning, so the first handler for a pair stays.
        /// </summary>
        public void AddProcess(HNMessageID id, PrecessPackage p)
        {

            if (p==null)
            {
                string error = string.Format("add process event :{0},add process function is null", id.ToString());
                HNLogger.WarningInfo(error, "MessageObservers", "AddProcess");
            }

            else if (KindObserversContainsMainID(id.MainID))
            {

                string error_0 = string.Format("kind observer have this key already ==>MainID:{0}", id.MainID.ToString());
                HNLogger.WarningInfo(error_0, "MessageObservers", "AddProcess");
            }
            else if (!SpecificObservers.ContainsKey(id))
            {
                string info = string.Format("add process event :{0}", id.ToString());
                HNLogger.Log(info, "MessageObservers", "AddProcess");
              
                SpecificObservers.Add(id, p);
            }
                
            else
            {
                string error = string.Format("already contains key :{0}", id.ToString());
                HNLogger.WarningInfo(error, "MessageObservers", "AddProcess");
            }
  
            
        }

        public void RemoveProcess(uint mainid, uint assid)
        {
            HNMessageID id = new HNMessageID(mainid, assid);
            RemoveProcess(id);
        }

        public void RemoveProcess(HNMessageID id)
        {
            if (SpecificObservers.ContainsKey(id))
            {

                string info = string.Format("Remove process event:{0}", id.ToString());
                HNLogger.Log(info, "MessageObservers", "RemoveProcess");

                SpecificObservers.Remove(id);
            }
            else
            {
                string info = string.Format("no contains key :{0}", id.ToString());
                HNLogger.WarningInfo(info, "MessageObservers", "RemoveProcess");
            }
        }

        public void Clear()
        {
            SpecificObservers.Clear();
            Kindobservers.Clear();
            defaultProcess = null;

        }

        public void DestroySelf()
        {
            if (SpecificObservers != null)
            {
                SpecificObservers.Clear();
                SpecificObservers = null;
            }

            if (Kindobservers != null)
            {
                Kindobservers.Clear();
                Kindobservers = null;
            }
            
            defaultProcess = null;
        }

        /// <summary>
        /// Runs on whichever thread calls it and catches any exception a handler throws, logging it
        /// rather than passing it to the caller. Example: for a package with main id 5 and
        /// assistant id 2, the handler under key 5 in Kindobservers runs alone if it exists.
        /// Otherwise the (5, 2) handler runs, and if there is none, the default handlers run.
        /// </summary>
        public void broadcast(IProtocol package)
        {
            try
            {
                uint mainid = package.MainID;
                uint assid = package.AssID;

                HNMessageID id = new HNMessageID(mainid, assid);

                string info = string.Format("broadcast :{0},IProtocol size:{1}", id.ToString(),package.GetPackageSize());
                HNLogger.Log(info, "MessageObservers", "broadcast");

                if (Kindobservers.ContainsKey(mainid))
                {
                    PrecessPackage kindprocess = Kindobservers[mainid];
                    if (kindprocess != null)
                    {
                        kindprocess(package);
                    }
                    else
                    {
                        HNLogger.Log("Kindobservers function is null", "MessageObservers", "broadcast");
                    }

                }
                else
                {
                    PrecessPackage p = GetProcess(id);

                    if (p != null)
                    {
                        p(package);
                    }
                    else
                    {
                        // GetProcess has already logged a warning for the missing pair before the
                        // default tier is tried.
                        MessageDefaultProcess(package);
                    }

                }
            }
            catch (Exception e)
            {
                HNLogger.Log("处理具体数据包抛出异常!", "MessageObservers", "broadcast");

                HNLogger.Log(e.Message + "\n\n" + e.StackTrace, null, null);
            }
        }

        #endregion

        /// <summary>
        /// If one combined default handler throws, the handlers after it in the invocation list do
        /// not run, and the exception reaches broadcast's catch.
        /// </summary>
        private void MessageDefaultProcess(IProtocol package)
        {
            if (defaultProcess != null)
            {
                defaultProcess(package);
            }
            else
            {
                HNLogger.WarningInfo("PrecessPackage event is null", "MessageObservers", "MessageDefaultProcess");
            }
        }

        #region  get

        private PrecessPackage GetProcess(uint mainid, uint assid)
        {
            HNMessageID id = new HNMessageID(mainid, assid);
            return GetProcess(id);

        }

        private PrecessPackage GetProcess(HNMessageID id)
        {

            if (SpecificObservers.ContainsKey(id))
            {

                return SpecificObservers[id];
            }
            else
            {
                HNLogger.WarningInfo("no contains key :" + id.ToString(), "MessageObservers", "GetProcess");
                return null;
            }
        }
        #endregion

        #region  property

        /// <summary>
        /// Scans every pair key in turn, because SpecificObservers is keyed by the full pair and
        /// cannot be looked up by main id alone.
        /// </summary>
        private bool SpecificObserversContainsMainID(uint mainid)
        {

            foreach (HNMessageID id in SpecificObservers.Keys)
            {
                if (id.MainID == mainid) return true;
            }
            return false;
        }

        private bool KindObserversContainsMainID(uint mainid)
        {
            return Kindobservers.ContainsKey(mainid);
        }

        #endregion

    }
}
