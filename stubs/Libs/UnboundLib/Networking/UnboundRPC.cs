// Replacement for UnboundLib: the UnboundRPC attribute that marks a static method NetworkingManager.RPC may call.
using System;

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute
    {
    }
}
