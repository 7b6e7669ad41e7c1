using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;


namespace DalbeVel.Effects
{
    /// <summary>
    /// Static pool for TrailFire objects — 30 pre-allocated, up to 200 max.
    /// Reduces GC pressure by reusing pooled objects instead of Instantiate/Destroy.
    /// </summary>
    public static class TrailFirePool
    {
        private static Stack<TrailFire> pool = new Stack<TrailFire>();
        private static Transform poolContainer;
        private static bool isInitialized = false;
        private const int INITIAL_POOL_SIZE = 30;
        private const int MAX_POOL_SIZE = 200;

        /// <summary>
        /// Инициализирует пул и создаёт начальные объекты (вызывать только при необходимости)
        /// </summary>
        public static void EnsureInitialized()
        {
            // Also rebuilds when the container has been destroyed, not only on the first call.
            if (isInitialized && poolContainer != null) return;

            var containerObj = new GameObject("TrailFirePool");
            // Survives scene loads, so pooled fires are kept between scenes.
            GameObject.DontDestroyOnLoad(containerObj);
            poolContainer = containerObj.transform;

            for (int i = 0; i < INITIAL_POOL_SIZE; i++)
            {
                var fire = CreateNew();
                fire.gameObject.SetActive(false);
                pool.Push(fire);
            }
            isInitialized = true;
        }

        private static TrailFire CreateNew()
        {
            GameObject obj = new GameObject("TrailFire");
            obj.transform.SetParent(poolContainer); // Создаём уже под пулом — избегает SetParent в Get()
            TrailFire fire = obj.AddComponent<TrailFire>();
            fire.CreateVisuals();
            return fire;
        }

        public static TrailFire Get()
        {
            // Авто-инициализация при первом обращении
            EnsureInitialized();

            // An empty pool creates a new fire, so Get never comes back empty-handed and the pool
            // can grow past 30.
            TrailFire fire = pool.Count > 0 ? pool.Pop() : CreateNew();

            fire.gameObject.SetActive(true);
            return fire;
        }

        public static void Return(TrailFire fire)
        {
            if (fire == null) return;
            fire.Deactivate();
            // Beyond 200 pooled fires, or with no container, a returned fire is destroyed instead.
            if (pool.Count < MAX_POOL_SIZE && poolContainer != null)
            {
                fire.transform.SetParent(poolContainer);
                fire.gameObject.SetActive(false);
                pool.Push(fire);
            }
            else
            {
                GameObject.Destroy(fire.gameObject);
            }
        }

        /// <summary>
        /// Return all active TrailFires (e.g. on round reset)
        /// </summary>
        public static void ReturnAllActive()
        {
            var activeFires = GameObject.FindObjectsOfType<TrailFire>();
            foreach (var fire in activeFires)
            {
                // Fires already back in the pool are inactive and skipped, so none is pushed
                // twice.
                if (fire != null && fire.gameObject.activeInHierarchy)
                    Return(fire);
            }
            TrailFire.ClearActiveFiresList();
        }

    }
}
