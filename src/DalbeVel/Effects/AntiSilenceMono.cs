/*
 * Caches the attached Player in Start and has no other behavior; the cached reference is not read
 * anywhere in this class, and OnDestroy is empty.
 */
using System.Runtime.CompilerServices;
using ClassesManagerReborn;
using ClassesManagerReborn.Util;
using Sonigon;
using UnboundLib;
using UnityEngine;
using HarmonyLib;
using UnboundLib.Cards;
using DalbeVel.Cards;
using CardThemeLib;
namespace DalbeVel.Effects
{
    public class AntiSilenceMono : MonoBehaviour
    {
        private Player player = null;
        public void Start()
        {
            player = GetComponent<Player>();
        }
        private void OnDestroy()
        {

        }

    }
}
