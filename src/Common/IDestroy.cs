namespace Common
{   
	/// <summary>
	/// long time destroy 
	/// </summary>
    public interface IDestroy
    {
		/// <summary>
		/// Socket, buffer, fetcher, cache and listener contracts all extend this teardown hook.
		/// </summary>
		void DestroySelf();
    }
}
