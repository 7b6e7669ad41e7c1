// Replacement for UnboundLib: Extensions, the lookups of a player's gun and magazine that the replacements share.
using UnityEngine;

namespace UnboundLib.Extensions
{
    internal static class PlayerExtensions
    {
        public static Gun GetGun(this CharacterData data)
        {
            return data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
        }

        public static GunAmmo GetGunAmmo(this Gun gun)
        {
            return gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
        }
    }
}
