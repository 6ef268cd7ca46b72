namespace Tools
{
	/// <summary>
	/// A simple delegate that requires no parameters and returns void.
	/// </summary>
	public delegate void CallBack();

	/// <summary>
	/// A delegate that takes a single object parameter and returns void.
	/// </summary>
	public delegate void CallBackArg<T>(T t);

    /// <summary>
    /// Same name as CallBackArg&lt;T&gt;; the generic argument count picks the overload.
    /// </summary>
    public delegate void CallBackArg<T, U>(T t, U u);

    public delegate void CallBackArg<T, U, K>(T t, U u, K k);

    public delegate void CallBackArg<T, U, K, J>(T t, U u, K k, J j);

	/// <summary>
	/// A simple delegate that requires no parameters and returns an object.
	/// </summary>
	public delegate object CallBackReturn();

    public delegate T CallBackReturn<T>();

    /// <summary>
    /// Returns object, not T, so callers must cast the result.
    /// </summary>
    public delegate object CallBackArgRturn<T>(T t);
}
