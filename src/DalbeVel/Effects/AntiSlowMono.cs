/*
 * Every frame, clears the three slow values on the same object's CharacterStatModifiers, so any
 * slow applied to this player lasts at most until this component's next Update.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Cards;
using UnityEngine;
using CardThemeLib;
namespace DalbeVel.Effects
{
    public class AntiSlowMono : MonoBehaviour
    {
        private Player player = null;
        CharacterStatModifiers stats = null;
        public void Start()
        {
            player = GetComponent<Player>();
            stats = this.GetComponent<CharacterStatModifiers>();
        }
        public void Update()
        {
            if (stats != null)
            {
                // Writes only when one of the values is positive, so frames without a slow leave
                // the stats untouched.
                if (stats.slow > 0f || stats.slowSlow > 0f || stats.fastSlow > 0f)
                {
                    stats.slow = 0f;
                    stats.slowSlow = 0f;
                    stats.fastSlow = 0f;
                }
            }
        }

        private void OnDestroy()
        {
        }
    }
}
