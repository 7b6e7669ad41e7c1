// Stand-in for the Unity engine: GameObject, a named, layered, activatable holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        private int layerValue;
        private string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            base.name = name;
            if (withTransform)
            {
                transformComponent = new Transform();
                transformComponent.AttachTo(this);
                this.components.Add(transformComponent);
            }
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return layerValue; }
            // Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
            set { layerValue = value; }
        }

        public string tag
        {
            get { return tagValue; }
            // Any string is accepted here and null becomes "Untagged", whereas Unity throws for a
            // tag that is not defined in the project's tag list.
            set { tagValue = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag)
                {
                    return false;
                }
                Transform parent = transformComponent != null ? transformComponent.parentTransform : null;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || isDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
            {
                Engine.ActiveChanged(this, nowActive);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (isDestroyed)
            {
                throw new InvalidOperationException("AddComponent on a destroyed GameObject " + name);
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException("AddComponent: not a concrete component type: " + componentType);
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (transformComponent != null && componentType.IsInstanceOfType(transformComponent))
                {
                    return transformComponent;
                }
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = Component.Create(componentType);
            c.AttachTo(this);
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        private Transform ReplaceTransform(Type componentType)
        {
            Transform old = transformComponent;
            Transform t = (Transform)Component.Create(componentType);
            t.AttachTo(this);
            if (old != null)
            {
                t.TakeOver(old);
                int index = components.IndexOf(old);
                components[index] = t;
                old.isDestroyed = true;
            }
            else
            {
                components.Insert(0, t);
            }
            transformComponent = t;
            return t;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            if (isDestroyed)
            {
                return null;
            }
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && (!(component is Object o) || o);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectOwn(typeof(T), result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            CollectOwn(typeof(T), results);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            CollectOwn(type, result);
            return result.ToArray();
        }

        internal void CollectOwn<T>(Type type, List<T> result)
        {
            if (isDestroyed)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectChildren(type, includeInactive, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectChildren(typeof(T), includeInactive, result, false);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectChildren(typeof(T), includeInactive, results, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> result = new List<Component>();
            CollectChildren(type, includeInactive, result, false);
            return result.ToArray();
        }

        // Depth first, this object first, as Unity orders them.
        internal bool CollectChildren<T>(Type type, bool includeInactive, List<T> result, bool firstOnly)
        {
            if (isDestroyed || (!includeInactive && !activeInHierarchy))
            {
                return false;
            }
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add((T)(object)c);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                if (child.gameObject.CollectChildren(type, includeInactive, result, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = transformComponent;
            while (t != null)
            {
                GameObject go = t.gameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
                t = t.parentTransform;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Transform t = transformComponent;
            while (t != null)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    t.gameObject.CollectOwn(typeof(T), result);
                }
                t = t.parentTransform;
            }
            return result.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.isDestroyed)
                {
                    received |= mb.ReceiveMessage(methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                string rootName = slash < 0 ? trimmed : trimmed.Substring(0, slash);
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (go.activeInHierarchy && go.transform.parentTransform == null && go.name == rootName)
                    {
                        if (slash < 0)
                        {
                            return go;
                        }
                        Transform t = go.transform.Find(trimmed.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal override void DestroyInternal()
        {
            // Only this object is flagged as destroyed, so its own components stop being returned,
            // but its components and child objects are left as they are; Unity destroys the
            // components and the whole child hierarchy with it.
            isDestroyed = true;
        }
    }
}
