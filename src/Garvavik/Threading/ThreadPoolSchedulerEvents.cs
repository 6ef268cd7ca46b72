namespace Garvavik.Threading {
	/// <summary>
	/// Used when dispatching delegates to the thread scheduler.
	/// </summary>
	public delegate void ThreadPoolSchedulerEvent (IThreadWorkerObject[] finishedObjects);

	/// <summary>
	/// Similar to ThreadPoolSchedulerEvent, except the event is triggered by a queued IThreadWorkerObject that wants to notify the sender that it's finished.
	/// </summary>
	public delegate void ThreadedWorkCompleteEvent(IThreadWorkerObject finishedObject);

}
