/*
 * Runs an IEnumerator as a Unity coroutine on a GameObject created for it. When the coroutine
 * finishes, the optional callback runs and the object is destroyed three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tools
{
    public class HNSimpleTask:MonoBehaviour
    {
        public IEnumerator Task;
        CallBack FinishedCallback;

        public static void StartTask(IEnumerator task,CallBack finished=null)
        {            
            GameObject go = new GameObject("SimpleTask");
            HNSimpleTask me = go.AddComponent<HNSimpleTask>();
            me.Task = task;
            me.FinishedCallback = finished;
            me.StartWork();
            HNLogger.Log("新建任务：" +task.ToString(),"SimpleTask","StartTask");
        }

        public void StartWork()
        {
            this.StartCoroutine(Work());
        }

        IEnumerator Work()
        {
            // Yielding the nested coroutine suspends Work until Task finishes.
            yield return StartCoroutine(Task);
            Finished();
        }

        void Finished()
        {
            if (FinishedCallback != null)
            {
                FinishedCallback();
            }
            // The object is destroyed three seconds later, not at once. If the callback throws,
            // this line is not reached.
            GameObject.DestroyObject(this.gameObject, 3.0f);
        }
    }
}
