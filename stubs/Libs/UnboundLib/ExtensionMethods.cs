// Replacement for UnboundLib: ExtensionMethods (delayed actions, GetOrAddComponent, field access by name).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace UnboundLib
{
    public static class ExtensionMethods
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Runs action after the given (scaled) seconds, as a coroutine on the behaviour.
        public static void ExecuteAfterSeconds(this MonoBehaviour mb, float delay, Action action)
        {
            mb.StartCoroutine(AfterSeconds(delay, action));
        }

        // Runs action after the given number of frames, as a coroutine on the behaviour.
        public static void ExecuteAfterFrames(this MonoBehaviour mb, int frames, Action action)
        {
            mb.StartCoroutine(AfterFrames(frames, action));
        }

        private static IEnumerator AfterSeconds(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        private static IEnumerator AfterFrames(int frames, Action action)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            action();
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            T existing = go.GetComponent<T>();
            if (existing != null)
            {
                return existing;
            }
            return go.AddComponent<T>();
        }

        // Sets an instance field by name, public or not, looking through the base classes.
        public static void SetFieldValue(this object obj, string name, object value)
        {
            FindField(obj, name).SetValue(obj, value);
        }

        // Reads an instance field by name, public or not, looking through the base classes.
        public static object GetFieldValue(this object obj, string name)
        {
            return FindField(obj, name).GetValue(obj);
        }

        private static FieldInfo FindField(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(obj.GetType().FullName, name);
        }
    }
}
