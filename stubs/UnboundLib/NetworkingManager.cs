// Stand-in for UnboundLib's networking (NetworkingManager, UnboundRPC): offline, so no peer receives anything.
using System;

namespace UnboundLib
{
    public static class NetworkingManager
    {
        /// <summary>Sends to every other client; offline there are none, so nothing happens.</summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data)
        {
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute
    {
    }
}
