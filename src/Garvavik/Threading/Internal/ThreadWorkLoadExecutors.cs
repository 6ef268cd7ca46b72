namespace Garvavik.Threading.Internal {
	/// <summary>
	/// Executors that work over a subset of a given array.
	/// </summary>
	public delegate void ThreadWorkloadExecutor<T>(T workload);
	public delegate void ThreadWorkloadExecutorArg<T>(T workload, object extraArgument);

	/// <summary>
	/// Indexed forms add the workload's index; Arg forms add one untyped object.
	/// </summary>
	public delegate void ThreadWorkloadExecutorIndexed<T>(T workload, int workloadIndex);
	public delegate void ThreadWorkloadExecutorArgIndexed<T>(T workload, int workloadIndex, object extraArgument);

}
