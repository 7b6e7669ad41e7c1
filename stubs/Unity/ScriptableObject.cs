// Stand-in for the Unity engine: ScriptableObject, a data object that lives outside any GameObject.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Instances are created by reflection, given an empty name, and then sent Awake and OnEnable.
    /// Destroying one sends OnDisable and OnDestroy once, before the base teardown.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created: not a concrete ScriptableObject type.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Call0(so, "Awake");
            Messages.Call0(so, "OnEnable");
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return CreateInstance(t);
                    }
                }
            }
            return null;
        }

        internal override void DestroyInternal()
        {
            if (!isDestroyed)
            {
                Messages.Call0(this, "OnDisable");
                Messages.Call0(this, "OnDestroy");
            }
            base.DestroyInternal();
        }
    }
}
