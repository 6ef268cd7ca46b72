namespace Garvavik.Threading.Internal {
	/// <summary>
	/// A wrapper interface used by the thread scheduler.
	/// The tri-delegate dispatch is converted into interfaces so they can be queued on a single list.
	/// </summary>
	public interface DispatchAction {
		void ExecuteDispatch();
		/// <summary>
		/// Reports whether ExecuteDispatch has already run for this queued item.
		/// </summary>
		bool Executed {get;}
	}
}
