/*
 * Declares an empty component type with no fields, methods or behavior of its own.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnityEngine;
using CardThemeLib;
using Photon.Pun;

namespace DalbeVel.Effects
{
    public  class OobImmunityMono :MonoBehaviour
    {
    }
}
