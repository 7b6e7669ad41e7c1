/*
 * Keeps a stack of reusable ScorchScatterLine objects under one container that survives scene
 * loads. ShowLine pulls a line from the stack, or creates a new one when the stack is empty, and
 * plays it. Each line calls Return when its animation ends. Return pushes the line back while
 * fewer than MAX_POOL_SIZE are stored and destroys it otherwise. ReturnAllActive forces every line
 * that is still showing back through Return.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Пул визуальных эффектов выстрелов для Scorch Scatter.
    /// </summary>
    public static class ScorchScatterPool
    {
        /// <summary>
        /// Holds only inactive lines; a popped line is outside the stack until Return pushes it
        /// again.
        /// </summary>
        private static Stack<ScorchScatterLine> pool = new Stack<ScorchScatterLine>();
        private static Transform poolContainer;
        private static bool isInitialized = false;
        
        /// <summary>
        /// Number of lines created up front on the first EnsureInitialized call.
        /// </summary>
        private const int INITIAL_POOL_SIZE = 15;
        /// <summary>
        /// Cap on stored lines; a line returned when 50 are already stored is destroyed rather than
        /// kept.
        /// </summary>
        private const int MAX_POOL_SIZE = 50;

        public static void EnsureInitialized()
        {
            // Setup runs again whenever the container is gone, even if it ran before; in that case
            // a fresh container is built and 15 more lines are pushed.
            if (isInitialized && poolContainer != null) return;

            GameObject containerObj = new GameObject("ScorchScatterPool");
            Object.DontDestroyOnLoad(containerObj);
            poolContainer = containerObj.transform;

            for (int i = 0; i < INITIAL_POOL_SIZE; i++)
            {
                var line = CreateNewLine();
                line.gameObject.SetActive(false);
                pool.Push(line);
            }

            isInitialized = true;
        }

        private static ScorchScatterLine CreateNewLine()
        {
            // Each line is parented under the container and initialized at once, so it has its
            // LineRenderer before any Play call.
            GameObject go = new GameObject("ScorchScatterLine");
            go.transform.SetParent(poolContainer);
            
            var line = go.AddComponent<ScorchScatterLine>();
            line.Initialize();
            
            return line;
        }

        public static void ShowLine(Vector2 from, Vector2 to, Player owner)
        {
            // Lets callers skip setup; the first shot triggers creation of the container and the
            // initial lines.
            EnsureInitialized();
            ScorchScatterLine line;
            
            if (pool.Count > 0)
            {
                line = pool.Pop();
            }
            else
            {
                line = CreateNewLine();
            }

            // Reactivates before Play so the line's Update runs and drives the animation.
            line.gameObject.SetActive(true);
            line.Play(from, to, owner);
        }

        public static void Return(ScorchScatterLine line)
        {
            if (line == null) return;

            // The container check also sends lines to Destroy when the container has been
            // destroyed, so none are left parented to a missing object.
            if (pool.Count < MAX_POOL_SIZE && poolContainer != null)
            {
                line.transform.SetParent(poolContainer);
                line.gameObject.SetActive(false);
                pool.Push(line);
            }
            else
            {
                Object.Destroy(line.gameObject);
            }
        }

        public static void ReturnAllActive()
        {
            // Returns only active instances, and the activeInHierarchy check skips lines already
            // sitting disabled in the pool.
            var activeLines = Object.FindObjectsOfType<ScorchScatterLine>();
            foreach (var line in activeLines)
            {
                if (line != null && line.gameObject.activeInHierarchy)
                {
                    Return(line);
                }
            }
        }
    }
}
