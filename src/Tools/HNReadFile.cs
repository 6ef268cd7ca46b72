/*
 * Reads a whole file on a low-priority background thread and passes the result to a callback. A
 * static Reading dictionary, locked on itself, records the paths in flight, so StartRead starts at
 * most one read per path. While a read runs, IsReading and GetReadProcess can be polled by path.
 * Completion, whether successful, missing-file or failed, goes through OnComplete, which invokes
 * the callback and then removes the path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common;

namespace Tools
{
    public class HNReadFile
    {
        /// <summary>
        /// C# locks are reentrant, so AddReading and GetReadProcess can call IsReading while they
        /// already hold this lock.
        /// </summary>
        private static Dictionary<string, HNReadFile> Reading=new Dictionary<string, HNReadFile>();

        public byte[] data = null;
        public float process = 0.0f;
        public bool haveError=false;
        string path = null;
        CallBackArg<HNReadFile> callback = null;
        Thread readThread=null;

        public HNReadFile(string path, CallBackArg<HNReadFile> EndCallback)
        {
            this.path = path;
            this.callback = EndCallback;
        }

        public static bool AddReading(HNReadFile read)
        {
            lock (Reading)
            {
                // The check and the Add run under one lock, so two threads cannot both register a
                // path. Dictionary.Add would throw on a duplicate key.
                if (IsReading(read.path))
                {
                    return false;
                }
                Reading.Add(read.path, read);
            }
            return true;
        }
        public static bool IsReading(string path)
        {
            lock (Reading)
            {
                return Reading.ContainsKey(path);
            }
        }
        public static float GetReadProcess(string path)
        {
            lock (Reading)
            {
                if (IsReading(path))
                {
                    HNReadFile re = Reading[path];
                    return re.process;
                }
            }
            return 0.0f;
        }
        public static HNReadFile StartRead(string path, CallBackArg<HNReadFile> callback)
        {
            HNReadFile read = new HNReadFile(path, callback);
            // If the path is already being read, the returned object is never started. Its
            // callback never fires and data stays null.
            if (AddReading(read))
            {
                read.StartReading();
            }
            return read;
        }

        public void StartReading()
        {
            readThread = new Thread(Run);
            // A background thread does not keep the process alive if the app quits mid-read.
            readThread.IsBackground = true;
            readThread.Priority = ThreadPriority.Lowest;
            readThread.Start();
        }

        private void Run()
        {
            bool exists = System.IO.File.Exists(path);
            // A missing file still reaches the callback, with haveError true and data null.
            if (!exists)
            {
                HNLogger.Log("文件不存在:" + path, "ReadFile");
                this.haveError = true;
                OnComplete();
                return;
            }
            try
            {
                data = HNFileTools.ReadFile(path);
            }
            catch (System.IO.IOException io)
            {
                HNLogger.Log(io.Message + "\n\n" + io.StackTrace);
                // On either catch, data stays null. The finally below then runs OnComplete just as
                // on success.
                this.haveError = true;
            }
            catch (System.Exception exp)
            {
                HNLogger.Log(exp.Message + "\n\n" + exp.StackTrace);
                this.haveError = true;
            }
            finally
            {
                OnComplete();
            }
        }

        /// <summary>
        /// The callback runs on the read thread, not Unity's main thread. data is cleared as soon
        /// as it returns, so the callback must keep the array reference itself. The path stays in
        /// Reading until after the callback, and leaves it even when the callback throws.
        /// </summary>
        private void OnComplete()
        {
            try
            {
                if (callback != null)
                {
                    callback(this);
                }
                else
                {
                    HNLogger.Log("回调为null","ReadFile","OnComplete");
                }
            }
            finally
            {
                DestroySelf();

                lock (Reading)
                {
                    HNReadFile.Reading.Remove(this.path);
                }
            }
        }

        /// <summary>
        /// The path and haveError stay untouched, because OnComplete still needs the path to remove
        /// this entry from Reading.
        /// </summary>
        private void DestroySelf()
        {
            readThread = null;
            data = null;
            callback = null;
        }


    }
}
