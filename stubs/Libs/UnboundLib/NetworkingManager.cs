// Replacement for UnboundLib: NetworkingManager.RPC, which runs an [UnboundRPC] static method on every client (offline: here, at once).
using System;
using System.Reflection;
using UnboundLib.Networking;
using UnityEngine;

namespace UnboundLib
{
    public static class NetworkingManager
    {
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // Offline there is one client, this one: the method runs locally, now.
        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            object[] args = data ?? new object[0];
            MethodInfo method = Find(targetType, methodName, args);
            if (method == null)
            {
                Debug.LogError("[NetworkingManager] no [UnboundRPC] method " + targetType.FullName + "." + methodName
                    + " taking " + args.Length + " argument(s)");
                return;
            }
            try
            {
                method.Invoke(null, Convert(method.GetParameters(), args));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("[NetworkingManager] RPC " + targetType.Name + "." + methodName + " threw: " + e.InnerException);
            }
        }

        private static MethodInfo Find(Type targetType, string methodName, object[] args)
        {
            foreach (MethodInfo m in targetType.GetMethods(AnyStatic))
            {
                if (m.Name == methodName && m.GetParameters().Length == args.Length
                    && m.GetCustomAttribute<UnboundRPC>() != null)
                {
                    return m;
                }
            }
            return null;
        }

        // As the network would: each value arrives as the parameter's type (numbers converted).
        private static object[] Convert(ParameterInfo[] parameters, object[] args)
        {
            object[] result = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                Type wanted = parameters[i].ParameterType;
                if (value != null && !wanted.IsInstanceOfType(value) && wanted.IsPrimitive && value is IConvertible)
                {
                    value = System.Convert.ChangeType(value, wanted);
                }
                result[i] = value;
            }
            return result;
        }
    }
}
