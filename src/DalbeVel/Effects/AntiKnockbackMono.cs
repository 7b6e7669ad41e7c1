/*
 * Caches its Player on Start and does nothing else; GravitySurgeMono.PullPlayer checks for this
 * component and skips pulling any player that carries it.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Cards;
using UnityEngine;
using CardThemeLib;
using Sonigon;
using Photon.Pun;
using UnboundLib.GameModes;
using DalbeVel.Extensions;
using Sonigon.Internal;
namespace DalbeVel.Effects
{
    public class AntiKnockbackMono : MonoBehaviour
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
