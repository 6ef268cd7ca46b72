/*
 * Writes through UnityEngine.Debug's three log levels, putting a bracketed class and method tag
 * ahead of the message; LogError alone writes the message bare.
 */
using UnityEngine;

/// <summary>
/// Project log; writes through UnityEngine.Debug, prefixed as "[class][method]" where they are
/// given.
/// </summary>
public static class HNLogger
{
    public static void Log(string message, string className = null, string method = null)
    {
        Debug.Log(Prefix(className, method) + message);
    }

    public static void WarningInfo(string message, string className, string method)
    {
        Debug.LogWarning(Prefix(className, method) + message);
    }

    public static void ErrorInfo(string message, string className, string method)
    {
        Debug.LogError(Prefix(className, method) + message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    /// <summary>
    /// Each part is added only when it is non-null, so Prefix("Net", null) gives "[Net]", and two
    /// nulls give an empty prefix.
    /// </summary>
    private static string Prefix(string className, string method)
    {
        string prefix = string.Empty;
        if (className != null) prefix += "[" + className + "]";
        if (method != null) prefix += "[" + method + "]";
        return prefix;
    }
}
