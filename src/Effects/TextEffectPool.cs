/*
 * Keeps a separate stack of reusable pop-ups for each effect type T, because each closed generic
 * type gets its own static fields. Get reuses or creates an effect, and Show positions and starts
 * it. Return hides an effect and stores it, or destroys it once ten are already stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Пул для текстовых эффектов
    /// </summary>
    public static class TextEffectPool<T> where T : FloatingTextEffect
    {
        private static readonly Stack<T> pool = new Stack<T>();
        private static Transform poolContainer = null;
        private const int MAX_POOL_SIZE = 10;

        private static void EnsureContainer()
        {
            if (poolContainer == null)
            {
                GameObject container = new GameObject("TextEffectPool_" + typeof(T).Name);
                Object.DontDestroyOnLoad(container);
                poolContainer = container.transform;
            }
        }

        public static T Get()
        {
            EnsureContainer();

            T effect;

            // New objects are marked DontDestroyOnLoad, and their Awake builds the text meshes as
            // soon as AddComponent runs.
            if (pool.Count > 0)
            {
                effect = pool.Pop();
            }
            else
            {
                GameObject newObj = new GameObject(typeof(T).Name);
                Object.DontDestroyOnLoad(newObj);
                effect = newObj.AddComponent<T>();
            }

            effect.gameObject.SetActive(true);
            return effect;
        }

        public static void Return(T effect)
        {
            // Unity's null comparison also catches an effect whose object has already been
            // destroyed.
            if (effect == null) return;

            effect.gameObject.SetActive(false);

            // For example, when ten effects are already stored, an eleventh returned effect is
            // destroyed.
            if (pool.Count < MAX_POOL_SIZE)
            {
                effect.transform.SetParent(poolContainer);
                pool.Push(effect);
            }
            else
            {
                Object.Destroy(effect.gameObject);
            }
        }

        /// <summary>
        /// Быстрый показ эффекта в позиции
        /// </summary>
        public static void Show(Vector3 position)
        {
            T effect = Get();
            effect.Activate(position);
        }

        public static int PoolSize => pool.Count;
    }
}
