// Replacement for ClassesManagerReborn: the manager that finds every ClassHandler and runs it once the cards are built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;

namespace ClassesManagerReborn
{
    internal static class ClassesManager
    {
        private static bool scheduled;
        private static bool started;

#pragma warning disable CA2255 // the library sets itself up when its assembly loads, as the plugin system would
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            // The handlers run on the frame after the first card is built (the plugin builds them all in its Start),
            // or at the latest when the game starts.
            CardManager.CardRegistered += card =>
            {
                if (!scheduled)
                {
                    scheduled = true;
                    Unbound.Instance.ExecuteAfterFrames(1, RunHandlers);
                }
            };
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm =>
            {
                RunHandlers();
                return Empty();
            });
            ModdingUtils.Utils.Cards.instance.AddCardValidationFunction(ClassesRegistry.PlayerMayTake);
        }

        private static IEnumerator Empty()
        {
            yield break;
        }

        // Makes each ClassHandler subclass of the loaded assemblies once and starts its Init.
        private static void RunHandlers()
        {
            if (started)
            {
                return;
            }
            started = true;
            foreach (Type type in HandlerTypes())
            {
                ClassHandler handler;
                try
                {
                    handler = (ClassHandler)Activator.CreateInstance(type, true);
                }
                catch (Exception e)
                {
                    Debug.LogError("[ClassesManager] cannot make " + type.FullName + ": " + e.Message);
                    continue;
                }
                try
                {
                    Unbound.Instance.StartCoroutine(handler.Init());
                }
                catch (Exception e)
                {
                    Debug.LogError("[ClassesManager] " + type.FullName + ".Init threw: " + e);
                }
            }
        }

        private static List<Type> HandlerTypes()
        {
            List<Type> result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && !t.IsAbstract && typeof(ClassHandler).IsAssignableFrom(t)
                        && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        result.Add(t);
                    }
                }
            }
            return result;
        }
    }
}
