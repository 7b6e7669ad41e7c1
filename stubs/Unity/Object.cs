// Stand-in for the Unity engine: Object, the base of every engine object, with Unity's null rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private int instanceId;
        private string objectName;
        internal bool isDestroyed;
        public HideFlags hideFlags { get; set; }

        public Object()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        }

        internal void NewInstanceId()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
            isDestroyed = false;
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o is null && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        private static bool IsAlive(Object o)
        {
            return !(o is null) && !o.isDestroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive && !yAlive)
            {
                // Two destroyed objects compare equal to null; two distinct destroyed objects are still different.
                if (x is null || y is null)
                {
                    return true;
                }
                return ReferenceEquals(x, y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so anything alive is destroyed;
        /// Unity refuses to destroy an asset this way unless the argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            Engine.DestroyNow(obj);
        }

        // Called by the engine when the object is destroyed; GameObject and Component do their part.
        internal virtual void DestroyInternal()
        {
            isDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // One scene only: nothing is unloaded, so every object already survives.
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Engine.FindAll(typeof(T), false))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in Engine.FindAll(typeof(T), includeInactive))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, Vector3.zero, Quaternion.identity, false);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation, true);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation, true);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }
    }

    // Instantiate: copies a GameObject tree (or a lone object) as Unity does. Engine types copy their whole
    // state; script fields are copied as Unity serializes them (public or [SerializeField], not
    // [NonSerialized]); references into the copied tree are pointed at the copies.
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool hasPose)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                return CloneLoose(original);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<(Component source, Component copy)> pairs = new List<(Component, Component)>();
            GameObject root = CopyTree(sourceRoot, null, map, pairs);
            root.name = sourceRoot.name + "(Clone)";
            foreach ((Component source, Component copy) in pairs)
            {
                CopyFields(source, copy, source.GetType(), map, 0);
            }

            // Place the copy before any of its messages run, so no activation is seen twice.
            Transform src = sourceRoot.transform;
            Transform t = root.transform;
            Vector3 worldPos = src.position;
            Quaternion worldRot = src.rotation;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (hasPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null || worldSpace)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }

            List<Component> added = new List<Component>();
            CollectComponents(root, added);
            foreach (Component c in added)
            {
                if (!c.isDestroyed && c.owner != null && !c.owner.isDestroyed)
                {
                    Engine.ComponentAdded(c);
                }
            }
            return original is GameObject ? root : map[original];
        }

        private static void CollectComponents(GameObject go, List<Component> result)
        {
            result.AddRange(go.components);
            foreach (Transform child in go.transform.children)
            {
                CollectComponents(child.gameObject, result);
            }
        }

        private static GameObject CopyTree(GameObject source, Transform parentCopy, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.isDestroyed)
                {
                    continue;
                }
                Component cc = Component.Create(c.GetType());
                cc.AttachTo(copy);
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Transform st)
                {
                    Transform ct = (Transform)cc;
                    copy.transformComponent = ct;
                    ct.localPositionValue = st.localPositionValue;
                    ct.localRotationValue = st.localRotationValue;
                    ct.localScaleValue = st.localScaleValue;
                    ct.parentTransform = parentCopy;
                    if (parentCopy != null)
                    {
                        parentCopy.children.Add(ct);
                    }
                }
                pairs.Add((c, cc));
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copy.transformComponent, map, pairs);
            }
            return copy;
        }

        private static Object CloneLoose(Object original)
        {
            Type type = original.GetType();
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            Object copy;
            if (ctor != null)
            {
                copy = (Object)ctor.Invoke(null);
            }
            else
            {
                copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
                copy.NewInstanceId();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            CopyFields(original, copy, type, map, 0);
            copy.hideFlags = original.hideFlags;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Fields the engine keeps for itself; the clone gets its own.
        private static bool IsBookkeeping(Type declaring)
        {
            return declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(MonoBehaviour)
                || declaring == typeof(Transform) || declaring == typeof(GameObject);
        }

        private static void CopyFields(object source, object copy, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsBookkeeping(t))
                {
                    continue;
                }
                bool engineType = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engineType && !IsSerialized(f))
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (Copy(value, engineType, map, depth, out object result))
                    {
                        f.SetValue(copy, result);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        // Copies one value; false when Unity would not serialize it (the field keeps its initial value).
        private static bool Copy(object value, bool engineType, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null)
            {
                return true;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object mapped))
                {
                    result = mapped;
                }
                return true;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return true;
            }
            if (depth >= MaxDepth)
            {
                return engineType;
            }
            if (type.IsValueType)
            {
                if (type.Assembly == engineAssembly)
                {
                    return true;
                }
                if (!engineType && !type.IsDefined(typeof(SerializableAttribute), false))
                {
                    return false;
                }
                object boxed = value;
                CopyFields(value, boxed, type, map, depth + 1);
                result = boxed;
                return true;
            }
            if (value is Array array)
            {
                if (array.Rank != 1)
                {
                    return engineType;
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (Copy(array.GetValue(i), engineType, map, depth + 1, out object item))
                    {
                        copy.SetValue(item, i);
                    }
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object element in list)
                {
                    Copy(element, engineType, map, depth + 1, out object item);
                    copy.Add(item);
                }
                result = copy;
                return true;
            }
            if (value is Delegate)
            {
                return engineType;
            }
            if (engineType && value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dictionary)
                {
                    Copy(e.Value, true, map, depth + 1, out object item);
                    copy[e.Key] = item;
                }
                result = copy;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                object copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                result = copy;
                return true;
            }
            return engineType;
        }
    }
}
