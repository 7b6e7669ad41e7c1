// Stand-in for Photon PUN (offline): PhotonView, which runs an RPC locally at once on its GameObject's components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static int nextViewID = 1000;

        private int viewID;

        /// <summary>
        /// View ids here come from a counter starting at 1000 and are handed out in Awake or on
        /// first read, unlike PUN, which uses ids set on the view or allocated by PhotonNetwork.
        /// </summary>
        public int ViewID
        {
            get
            {
                Register();
                return viewID;
            }
        }

        public bool IsMine
        {
            get { return true; }
        }

        public Photon.Realtime.Player Owner
        {
            get { return PhotonNetwork.LocalPlayer; }
        }

        // A copy (Instantiate) carries its original's id: it gets its own.
        private void Awake()
        {
            if (viewID != 0 && Find(viewID) != this)
            {
                viewID = 0;
            }
            Register();
        }

        private void OnDestroy()
        {
            if (viewID != 0 && views.TryGetValue(viewID, out PhotonView v) && v == this)
            {
                views.Remove(viewID);
            }
        }

        private void Register()
        {
            if (viewID == 0)
            {
                viewID = nextViewID++;
                views[viewID] = this;
            }
        }

        public static PhotonView Find(int viewID)
        {
            PhotonView view;
            if (views.TryGetValue(viewID, out view) && view != null)
            {
                return view;
            }
            return null;
        }

        // Offline every target is this client: the named [PunRPC] method runs at once on each component of the GameObject that has it.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered)
            {
                return;
            }
            if (parameters == null)
            {
                parameters = new object[] { null };
            }
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null)
                {
                    continue;
                }
                MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters);
                if (method == null)
                {
                    continue;
                }
                found = true;
                method.Invoke(behaviour, Arguments(method, parameters));
            }
            if (!found)
            {
                Debug.LogError("PhotonView.RPC: no [PunRPC] method " + methodName + " on " + name);
            }
        }

        private static MethodInfo FindRpc(Type type, string methodName, object[] parameters)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true))
                    {
                        continue;
                    }
                    ParameterInfo[] ps = method.GetParameters();
                    int required = 0;
                    foreach (ParameterInfo p in ps)
                    {
                        if (!p.IsOptional)
                        {
                            required++;
                        }
                    }
                    // A method matches on its name, the PunRPC tag and the argument count alone,
                    // with optional parameters filled from their defaults. PUN also checks
                    // argument types and can pass a PhotonMessageInfo as the last argument, which
                    // this stub never does.
                    if (parameters.Length >= required && parameters.Length <= ps.Length)
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        private static object[] Arguments(MethodInfo method, object[] parameters)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i < parameters.Length)
                {
                    args[i] = parameters[i];
                }
                else
                {
                    args[i] = ps[i].DefaultValue;
                }
            }
            return args;
        }
    }
}
