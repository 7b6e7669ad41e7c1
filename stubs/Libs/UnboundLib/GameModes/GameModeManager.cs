// Replacement for UnboundLib: GameModeManager, the game-mode hooks by name (add, add once, remove, trigger).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnboundLib.GameModes
{
    public static class GameModeManager
    {
        private sealed class Hook
        {
            public Func<IGameModeHandler, IEnumerator> action;
            public bool once;
        }

        private static readonly Dictionary<string, List<Hook>> hooks =
            new Dictionary<string, List<Hook>>(StringComparer.OrdinalIgnoreCase);

        private static readonly IGameModeHandler handler = new OfflineGameModeHandler();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            Add(key, action, false);
        }

        // The hook runs at the next trigger of key only.
        public static void AddOnceHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            Add(key, action, true);
        }

        public static void RemoveHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (action == null || !hooks.TryGetValue(key, out List<Hook> list))
            {
                return;
            }
            // Delegates made from the same method and target are equal, so a method group removes its hook.
            list.RemoveAll(h => h.action.Equals(action));
        }

        // Runs every hook of key, one after another, each to its end. The hooks added until now run
        // (once-hooks are removed at this point; hooks added while they run wait for the next trigger).
        // The run starts at once as a coroutine of Unbound.Instance, so hooks that never wait finish
        // inside this call; the returned IEnumerator ends when the last hook has finished, so a caller
        // can `yield return` it, or step the engine while MoveNext() is true.
        public static IEnumerator TriggerHook(string key)
        {
            List<Hook> toRun = new List<Hook>();
            if (hooks.TryGetValue(key, out List<Hook> list))
            {
                toRun.AddRange(list);
                list.RemoveAll(h => h.once);
            }
            HookRun run = new HookRun(key, toRun);
            Unbound.Instance.StartCoroutine(run.Run());
            return run.WaitUntilDone();
        }

        private static void Add(string key, Func<IGameModeHandler, IEnumerator> action, bool once)
        {
            if (action == null)
            {
                return;
            }
            if (!hooks.TryGetValue(key, out List<Hook> list))
            {
                list = new List<Hook>();
                hooks[key] = list;
            }
            list.Add(new Hook { action = action, once = once });
        }

        private sealed class HookRun
        {
            private readonly string key;
            private readonly List<Hook> toRun;
            private Unbound host;
            private bool done;

            public HookRun(string key, List<Hook> toRun)
            {
                this.key = key;
                this.toRun = toRun;
            }

            // Steps each hook's IEnumerator, nested IEnumerators included, without giving a frame away;
            // only real waits (null, WaitForSeconds, a Coroutine ...) go to the engine.
            public IEnumerator Run()
            {
                host = Unbound.Instance;
                try
                {
                    foreach (Hook hook in toRun)
                    {
                        Stack<IEnumerator> stack = new Stack<IEnumerator>();
                        IEnumerator first = Start(hook);
                        if (first != null)
                        {
                            stack.Push(first);
                        }
                        while (stack.Count > 0)
                        {
                            IEnumerator top = stack.Peek();
                            bool more;
                            try
                            {
                                more = top.MoveNext();
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("[GameModeManager] hook " + key + " threw: " + e);
                                stack.Clear();
                                break;
                            }
                            if (!more)
                            {
                                stack.Pop();
                                continue;
                            }
                            if (top.Current is IEnumerator nested)
                            {
                                stack.Push(nested);
                                continue;
                            }
                            yield return top.Current;
                        }
                    }
                }
                finally
                {
                    done = true;
                }
            }

            private IEnumerator Start(Hook hook)
            {
                try
                {
                    return hook.action(handler);
                }
                catch (Exception e)
                {
                    Debug.LogError("[GameModeManager] hook " + key + " threw: " + e);
                    return null;
                }
            }

            public IEnumerator WaitUntilDone()
            {
                // Stops waiting too if the engine destroyed the host (and with it the run).
                while (!done && host != null)
                {
                    yield return null;
                }
            }
        }
    }
}
