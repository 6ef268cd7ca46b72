using System;

namespace Garvavik.Threading.Internal {

	/// <summary>
	/// Used internally by the scheduler to execute periodic tasks in the background.
	/// </summary>
	public struct DelayedQueueItem
	{
		/// <summary>
		/// This is a struct, so editing a copy leaves the queued item unchanged.
		/// </summary>
		public float time; 
		public Action action;
	}
}
