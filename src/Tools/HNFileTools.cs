using System.IO;

namespace Tools
{
    /// <summary>
    /// File helpers; IO errors reach the caller.
    /// </summary>
    public static class HNFileTools
    {
        public static byte[] ReadFile(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
