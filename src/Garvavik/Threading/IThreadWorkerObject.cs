namespace Garvavik.Threading {
	/// <summary>
	/// Interface for classes that will execute long-lasting tasks in a worker thread.
	/// They can be sent to the thread pool scheduler for execution, and they will be returned
	/// to you on the main thread after their execution has completed.
	/// </summary>
	public interface IThreadWorkerObject {

		/// <summary>
		/// An incoming worker object can either be executed here by the scheduler or sent to mult-threaded workload executors.
		/// If the stored data is too fine-grained to be distributed for parallel execution, the thread executing this method
		/// should independently invoke a multi-thread scheduler to parallelize the execution if possible.
		/// </summary>
		void ExecuteThreadedWork();

        /// <summary>
        /// 线程abort
        /// </summary>
        void AbortThreadedWork();
	}
}
