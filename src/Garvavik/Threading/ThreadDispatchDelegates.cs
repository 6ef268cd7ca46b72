namespace Garvavik.Threading {
	/// <summary>
	/// A simple delegate that takes no parameters and returns void.
	/// </summary>
	public delegate void ThreadDispatchDelegate();

	/// <summary>
	/// A delegate for doing multi-threaded work over large datasets without using IThreadWorkObject.
	/// All children of the class implementing this delegate will be impacted by its execution,
	/// and can access the workload using child property access semantics to perform work on their own partitioned collection.
	/// This pattern is useful when classes already have children over which are iterating to perform work,
	/// thus making their full memory structure the workload parameter.
	/// </summary>
	/// <param name='workLoad'>
	/// Sub-array of the larger workload to perform the work on.
	/// </param>
	/// <param name='firstIndex'>
	/// First index.
	/// </param>
	/// <param name='lastIndex'>
	/// Last index.
	/// </param>
	public delegate void MultithreadedWorkloadPackageComplete<T>(T[] workLoad, int firstIndex, int lastIndex);

	/// <summary>
	/// A multi-thread delegate that receives a workload array to execute on in parallel.
	/// </summary>
	/// <param name='workLoad'>
	/// Work load.
	/// </param>
	public delegate void MultithreadedWorkloadComplete<T>(T[] workLoad);

	/// <summary>
	/// A thread dispatch delegate that takes a single argument as an arbitrary object, and returns void.
	/// </summary>
	public delegate void ThreadDispatchDelegateArg(object arg);

	/// <summary>
	/// A thread dispatch delegate that takes no arguments, and returns an arbitrary object.
	/// </summary>
	public delegate object ThreadDispatchDelegateReturn();

	/// <summary>
	/// A thread dispatch delegate that takes a single argument and returns an arbitrary object.
	/// </summary>
	public delegate object ThreadDispatchDelegateArgReturn(object arg);
}
