// Replacement for UnboundLib: Unbound.Instance, the MonoBehaviour that hosts the library's coroutines.
using UnityEngine;

namespace UnboundLib
{
    public class Unbound : MonoBehaviour
    {
        private static Unbound instance;

        // Made on first use on its own DontDestroyOnLoad GameObject, and again after the engine destroyed it.
        public static Unbound Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("UnboundLib");
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<Unbound>();
                }
                return instance;
            }
        }
    }
}
