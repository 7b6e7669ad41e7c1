using System.Collections.Generic;
using UnityEngine;
using DalbeVel.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Patches
{
    /// <summary>
    /// Hex Rebound: knows who is hitting right now (bullet hit, explosion, Battery) and sends
    /// a slow, stun or silence that lands on a Hex Rebound holder back to that enemy.
    /// </summary>
    public static class HexReboundSourceContext
    {
        private const float TEXT_COOLDOWN = 0.5f;

        private struct SourceEntry
        {
            public Player source;
            public int frame;
        }

        private struct RecentSource
        {
            public Player source;
            public float from;
            public float until;
        }

        // Open contexts: a hit can spawn an explosion, so they nest.
        private static readonly List<SourceEntry> openSources = new List<SourceEntry>();

        // Sources registered for a target for a short time (Battery's effect may land outside its Update).
        private static readonly Dictionary<int, RecentSource> recentSources = new Dictionary<int, RecentSource>();

        private static readonly Dictionary<int, float> lastTextTimeByPlayer = new Dictionary<int, float>();

        // The debuff sent back passes through the same patches: let it through.
        private static bool reflecting;

        public static void Begin(Player source)
        {
            DropStaleContexts();
            openSources.Add(new SourceEntry { source = source, frame = Time.frameCount });
        }

        public static void End()
        {
            if (openSources.Count == 0) return;
            openSources.RemoveAt(openSources.Count - 1);
        }

        public static void RegisterPotentialSource(Player target, Player source, float seconds)
        {
            if (target == null || source == null) return;
            recentSources[target.playerID] = new RecentSource
            {
                source = source,
                from = Time.time,
                until = Time.time + seconds
            };
        }

        public static bool TryReflectSlow(Player target, float slowToAdd, bool isFastSlow)
        {
            Player source = GetReflectSource(target);
            if (source == null) return false;

            reflecting = true;
            try
            {
                source.data.stats.RPCA_AddSlow(slowToAdd, isFastSlow);
            }
            finally
            {
                reflecting = false;
            }

            ShowText(target);
            return true;
        }

        public static bool TryReflectStun(Player target, float f)
        {
            Player source = GetReflectSource(target);
            if (source == null || source.data.stunHandler == null) return false;

            reflecting = true;
            try
            {
                source.data.stunHandler.AddStun(f);
            }
            finally
            {
                reflecting = false;
            }

            ShowText(target);
            return true;
        }

        public static bool TryReflectSilence(Player target, float f)
        {
            Player source = GetReflectSource(target);
            if (source == null || source.data.silenceHandler == null) return false;

            reflecting = true;
            try
            {
                source.data.silenceHandler.RPCA_AddSilence(f);
            }
            finally
            {
                reflecting = false;
            }

            ShowText(target);
            return true;
        }

        /// <summary>
        /// The enemy to send the debuff back to, or null when the debuff stays on the target.
        /// </summary>
        private static Player GetReflectSource(Player target)
        {
            if (reflecting || target == null) return null;
            if (target.GetComponent<HexReboundMono>() == null) return null;

            Player source = CurrentSource(target);
            if (source == null || source == target) return null;
            if (source.teamID == target.teamID) return null;
            if (source.data == null || source.data.dead || source.data.stats == null) return null;

            return source;
        }

        private static Player CurrentSource(Player target)
        {
            DropStaleContexts();
            for (int i = openSources.Count - 1; i >= 0; i--)
            {
                if (openSources[i].source != null) return openSources[i].source;
            }

            if (recentSources.TryGetValue(target.playerID, out RecentSource recent))
            {
                float now = Time.time;
                if (recent.source != null && now >= recent.from && now <= recent.until)
                {
                    return recent.source;
                }
                recentSources.Remove(target.playerID);
            }
            return null;
        }

        // A context lives within one call: one left open in an earlier frame was never closed.
        private static void DropStaleContexts()
        {
            if (openSources.Count > 0 && openSources[openSources.Count - 1].frame != Time.frameCount)
            {
                openSources.Clear();
            }
        }

        private static void ShowText(Player target)
        {
            float now = Time.time;
            if (lastTextTimeByPlayer.TryGetValue(target.playerID, out float last) && now >= last && now - last < TEXT_COOLDOWN)
            {
                return;
            }
            lastTextTimeByPlayer[target.playerID] = now;

            TextEffectPool<HexReboundTextEffect>.Show(target.transform.position + new Vector3(0f, 0.5f, 0f));
        }
    }
}
