/*
 * Decides which address and address family a socket should connect with. On iOS players, GetIPv6
 * calls a native getIPv6 routine that returns a string split on "&&" into address and type;
 * elsewhere it returns the host followed by "&&ipv4". getIPType calls GetIPv6 only on iOS. It
 * switches to the returned address and InterNetworkV6 only when the type part equals "ipv6".
 * Otherwise it keeps the original IP and InterNetwork.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using Common;

namespace Sockets
{
    class HNIpv6
    {
        /// <summary>
        /// "__Internal" binds to a function linked statically into the iOS player binary, so this
        /// call resolves only on that platform.
        /// </summary>
        [DllImport("__Internal")]
        private static extern string getIPv6(string mHost, string mPort);

        public static string GetIPv6(string mHost, string mPort)
        {

            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                return getIPv6(mHost, mPort);
            }
            else
                return mHost + "&&ipv4";
        }

        public static void getIPType(string oldIp, string serverPorts, out string newIp, out AddressFamily mIPType)
        {
            newIp = oldIp;
            // These defaults are set first, so both out parameters hold a value on every path,
            // including empty results and caught exceptions.
            mIPType = AddressFamily.InterNetwork;
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                try
                {
                    string mIPv6 = GetIPv6(oldIp, serverPorts);

                    if (!string.IsNullOrEmpty(mIPv6))
                    {
                        // "&" is not a regex metacharacter, so this is a literal split:
                        // "host&&ipv4" gives ["host", "ipv4"].
                        string[] mAddresInfo = System.Text.RegularExpressions.Regex.Split(mIPv6, "&&");
                        if (mAddresInfo != null && mAddresInfo.Length >= 2)
                        {
                            string mipType = mAddresInfo[1];
                            if (mipType == "ipv6")
                            {
                                newIp = mAddresInfo[0];
                                mIPType = AddressFamily.InterNetworkV6;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    HNLogger.LogError("ipv6 error....." + e.Message + "\n" + e.StackTrace);
                }
            }

        }
    }
}
