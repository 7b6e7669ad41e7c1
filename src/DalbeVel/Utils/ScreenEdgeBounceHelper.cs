/*
 * Adds or removes the ObjectsToSpawn entry that gives projectiles a ScreenEdgeBounce, taken from
 * the card whose GameObject is named TargetBounce. The entry is found once through reflection on
 * CardManager's private activeCards and inactiveCards fields, then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnboundLib.Utils;

namespace DalbeVel
{
    internal static class ScreenEdgeBounceHelper
    {
        private static ObjectsToSpawn _cached;

        private static ObjectsToSpawn GetSpawnObject()
        {
            // Only a found entry is cached; when the search fails or finds nothing, the next call
            // searches again.
            if (_cached != null) return _cached;
            try
            {
                FieldInfo activeF = typeof(CardManager).GetField("activeCards", BindingFlags.NonPublic | BindingFlags.Static);
                FieldInfo inactiveF = typeof(CardManager).GetField("inactiveCards", BindingFlags.NonPublic | BindingFlags.Static);
                var active = ((System.Collections.ObjectModel.ObservableCollection<CardInfo>)activeF.GetValue(null)).ToList();
                var inactive = (List<CardInfo>)inactiveF.GetValue(null);
                // The result is the first spawn entry, across all TargetBounce cards, whose
                // AddToProjectile has a ScreenEdgeBounce component.
                _cached = active.Concat(inactive)
                    .Where(c => c.gameObject.name == "TargetBounce")
                    .SelectMany(c => c.GetComponent<Gun>().objectsToSpawn)
                    .FirstOrDefault(o => o.AddToProjectile.GetComponent<ScreenEdgeBounce>() != null);
            }
            catch (Exception e)
            {
                DalbeVel.LogError("[ScreenEdgeBounceHelper] Failed to get spawn object: " + e.Message);
            }
            return _cached;
        }

        public static void Add(Gun gun)
        {
            var bounceSpawn = GetSpawnObject();
            if (bounceSpawn == null || gun == null) return;

            var list = (gun.objectsToSpawn ?? new ObjectsToSpawn[0]).ToList();
            // This check compares AddToProjectile instead of whole entries, so a gun that already
            // spawns that prefab through another entry does not get a second one.
            if (list.Any(o => o != null && o.AddToProjectile == bounceSpawn.AddToProjectile)) return;

            list.Add(bounceSpawn);
            gun.objectsToSpawn = list.ToArray();
        }

        public static void Remove(Gun gun)
        {
            var bounceSpawn = GetSpawnObject();
            if (bounceSpawn == null || gun == null) return;

            var list = (gun.objectsToSpawn ?? new ObjectsToSpawn[0]).ToList();
            // Unlike Add, this removes only the first entry equal to the cached one, and it
            // reassigns the array only when something was removed.
            if (list.Remove(bounceSpawn))
                gun.objectsToSpawn = list.ToArray();
        }
    }
}
