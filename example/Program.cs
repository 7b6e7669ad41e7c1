// The host's part: loads the DalbeVel plugin as BepInEx does and plays a short match (README, "The example host").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;

/// <summary>
/// Holds the entry point and the fixed time step. Step is 0.02 s, so one second of game time takes
/// 50 engine steps. Host.Advance, Host.Run, PlayPoint and the block check in Match.Act all move
/// time by this step.
/// </summary>
public static class Program
{
    public const float Step = 0.02f;

    /// <summary>
    /// Reads the options, seeds Unity's random generator and loads the plugin, then either lists
    /// the mod's cards or plays a match. Exit code 2 means a bad option or a missing value, 1 means
    /// no plugin loaded, and 0 covers every other run.
    /// </summary>
    public static int Main(string[] args)
    {
        List<string> picks = new List<string>();
        List<string> enemyPicks = new List<string>();
        bool list = false;
        float seconds = 5f;
        int points = 1;
        int seed = 1;
        for (int i = 0; i < args.Length; i++)
        {
            // The argument after the current one, or null when the current one is last. Options
            // that take a value read it here, and the loop then skips over it.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                // --list takes no value: continue skips both the null check and the i++ below, so
                // the next argument is read as an option.
                case "--list": list = true; continue;
                // Repeatable; titles keep their command-line order, and that becomes the order of
                // the pick rounds.
                case "--pick": picks.Add(value); break;
                case "--enemy-pick": enemyPicks.Add(value); break;
                // Parsed with the invariant culture, so "2.5" always means two and a half seconds.
                // --points and --seed use the current culture's integer rules.
                case "--seconds": seconds = float.Parse(value, CultureInfo.InvariantCulture); break;
                case "--points": points = int.Parse(value); break;
                case "--seed": seed = int.Parse(value); break;
                default:
                    Console.Error.WriteLine("usage: [--list] [--pick TITLE]... [--enemy-pick TITLE]... [--seconds N] [--points N] [--seed N]");
                    return 2;
            }
            // --pick or --enemy-pick given as the last argument ends the run here with exit code
            // 2.
            if (value == null)
            {
                Console.Error.WriteLine(args[i] + " needs a value");
                return 2;
            }
            i++;
        }

        // Seeded before the plugin loads, so every later UnityEngine.Random draw, during loading
        // and during the match, follows from --seed (1 by default).
        UnityEngine.Random.InitState(seed);
        BaseUnityPlugin plugin = Host.LoadPlugin();
        if (plugin == null)
        {
            Console.Error.WriteLine("No plugin found in the DalbeVel assembly.");
            return 1;
        }
        BepInPlugin info = plugin.GetType().GetCustomAttribute<BepInPlugin>();
        // Keeps only the cards built by the plugin's assembly, sorted by name with case ignored,
        // so --list prints them in a fixed order.
        List<Card> cards = CardManager.cards.Values.Where(Host.FromMod).OrderBy(c => c.cardInfo.cardName, StringComparer.OrdinalIgnoreCase).ToList();
        Console.WriteLine($"{info.Name} {info.Version}: {cards.Count} cards registered, {cards.Count(Host.IsHidden)} hidden");

        if (list)
        {
            foreach (Card card in cards)
            {
                CardInfo c = card.cardInfo;
                // One line per card: name, rarity name, theme name, card category, the names of
                // its categories, and a "hidden" mark when Host.IsHidden holds.
                Console.WriteLine($"{c.cardName} | {RarityLib.Utils.RarityUtils.NameOf(c.rarity)} | {CardThemeLib.CardThemeLib.instance.NameOf(c.colorTheme)} | {card.category} | "
                    + string.Join(", ", c.categories.Select(x => x.name)) + (Host.IsHidden(card) ? " | hidden" : ""));
            }
            return 0;
        }

        Match match = new Match();
        match.Play(picks, enemyPicks, points, seconds);
        return 0;
    }
}

// What the game and BepInEx do around the plugin: load it, run hooks and coroutines to their end.
public static class Host
{
    /// <summary>
    /// Created on the first Run and reused after that; its one GameObject owns every coroutine the
    /// host starts.
    /// </summary>
    private static Runner runner;

    /// <summary>
    /// The plugin's assembly, set by LoadPlugin. FromMod and Match.Report compare types against it,
    /// so no card counts as the mod's until LoadPlugin has run.
    /// </summary>
    public static Assembly Mod;

    // Finds the plugin in the DalbeVel assembly as BepInEx does, runs Awake and Start, and the second after Start
    // (the plugin gives each card its categories one second in).
    public static BaseUnityPlugin LoadPlugin()
    {
        Mod = Assembly.Load("DalbeVel");
        // An assembly with no plugin gives an empty list; LoadPlugin then returns null and Main
        // exits with code 1.
        List<BaseUnityPlugin> plugins = PluginLoader.Load(Mod);
        if (plugins.Count == 0)
        {
            return null;
        }
        // 1.2 s is about 60 steps of 0.02 s. That goes a little past the one-second mark, so work
        // scheduled for that mark has run.
        Advance(1.2f);
        return plugins[0];
    }

    // A card that the plugin built (the game's own cards are registered too).
    public static bool FromMod(Card card)
    {
        // The game's own cards have no CustomCard and give null here; CustomCards from other mods
        // fail the assembly check.
        UnboundLib.Cards.CustomCard custom = card.cardInfo.GetComponent<UnboundLib.Cards.CustomCard>();
        return custom != null && custom.GetType().Assembly == Mod;
    }

    public static bool IsHidden(Card card)
    {
        // A card counts as hidden when it is disabled, or when ModdingUtils lists its CardInfo
        // among its hidden cards.
        return !card.enabled || ModdingUtils.Utils.Cards.instance.HiddenCards.Contains(card.cardInfo);
    }

    /// <summary>
    /// Steps the engine 0.02 s at a time until the total reaches seconds: 1f takes about 50 steps,
    /// and zero or a negative value takes none.
    /// </summary>
    public static void Advance(float seconds)
    {
        for (float t = 0f; t < seconds; t += Program.Step)
        {
            Engine.Step(Program.Step);
        }
    }

    // Runs a coroutine (a hook, a pick) to its end, stepping the engine; at most a minute of game time.
    public static void Run(IEnumerator routine)
    {
        if (runner == null)
        {
            runner = new GameObject("Host").AddComponent<Runner>();
        }
        bool done = false;
        runner.StartCoroutine(Wrap(routine, () => done = true));
        // Stepping stops as soon as done is set, or after 3000 steps (60 s of game time). A
        // routine still running at that point is not stopped; Run simply returns.
        for (int i = 0; !done && i < 3000; i++)
        {
            Engine.Step(Program.Step);
        }
    }

    /// <summary>
    /// Yields the routine as a nested coroutine and calls done only after it, so done marks the end
    /// of the whole routine.
    /// </summary>
    private static IEnumerator Wrap(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    public class Runner : MonoBehaviour
    {
    }
}

// Two players face each other: picks, battle, points; it prints what happens.
public class Match
{
    /// <summary>
    /// Damage totals per player, kept static so the Harmony patches below can add to them; each new
    /// Match clears both.
    /// </summary>
    public static readonly Dictionary<Player, float> dealt = new Dictionary<Player, float>();
    public static readonly Dictionary<Player, float> taken = new Dictionary<Player, float>();
    /// <summary>
    /// Shared by all matches, so the patches are applied only once per process. PatchAll applies
    /// every HarmonyPatch class in the host's assembly, including the logging classes in this file.
    /// </summary>
    private static Harmony harmony;

    public List<Player> players = new List<Player>();

    public Match()
    {
        if (harmony == null)
        {
            harmony = new Harmony("example.host.log");
            harmony.PatchAll(typeof(Match).Assembly);
        }
        dealt.Clear();
        taken.Clear();
        // A fresh match state comes first, then players 0 and 1 in that order, so players[0] is
        // the --pick side.
        RoundsHost.NewMatch();
        players.Add(RoundsHost.SpawnPlayer(0));
        players.Add(RoundsHost.SpawnPlayer(1));
        Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookGameStart));
    }

    public void Play(List<string> picks, List<string> enemyPicks, int points, float seconds)
    {
        // Player 0 finishes all of its pick rounds before player 1 starts.
        Pick(players[0], picks);
        Pick(players[1], enemyPicks);
        // The game shows the picked cards before the first point: a second in which the cards' components start.
        Host.Advance(1f);
        // Points are counted from 1. With --points 0 or less no point is played, but GameEnd still
        // runs and both players are still reported.
        for (int point = 1; point <= points; point++)
        {
            Console.WriteLine($"-- point {point}");
            PlayPoint(seconds);
        }
        Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookGameEnd));
        foreach (Player player in players)
        {
            Report(player);
        }
    }

    // Each title is a pick round; the extra picks that PlayerPickEnd hands out take the next titles.
    public void Pick(Player player, List<string> titles)
    {
        // Every title is queued before the first round; with nothing queued, the loop below never
        // runs.
        foreach (string title in titles)
        {
            CardChoice.instance.QueuePick(player.playerID, title);
        }
        while (CardChoice.instance.QueuedPicks(player.playerID) > 0)
        {
            // One round is the PickStart hook, one card picked and the PickEnd hook, each run to
            // its end before the next starts.
            Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart));
            Host.Run(CardChoice.instance.DoPick(1, player.playerID, PickerType.Player));
            Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd));
        }
    }

    // PointStart and BattleStart, as the game starts each point's battle; the seconds of play (each player
    // shoots when its gun is ready and blocks a bullet about to hit it); PointEnd, and both players revived
    // for the next point a second later.
    public void PlayPoint(float seconds)
    {
        Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookPointStart));
        Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookBattleStart));
        // battleOngoing is true only during the seconds of play and is false again before PointEnd
        // runs.
        GameManager.instance.battleOngoing = true;
        // On each step both players act, in list order, and then the engine advances; 5 s of play
        // is about 250 steps.
        for (float t = 0f; t < seconds; t += Program.Step)
        {
            foreach (Player player in players)
            {
                Act(player);
            }
            Engine.Step(Program.Step);
        }
        GameManager.instance.battleOngoing = false;
        Host.Run(GameModeManager.TriggerHook(GameModeHooks.HookPointEnd));
        // A second of game time passes after PointEnd before both players are revived.
        Host.Advance(1f);
        foreach (Player player in players)
        {
            player.data.healthHandler.Revive(true);
        }
    }

    private void Act(Player player)
    {
        if (player.data.dead)
        {
            return;
        }
        // The first other player still alive. With two players this is the opponent, or null once
        // the opponent is dead, in which case only the block check below runs.
        Player enemy = players.FirstOrDefault(p => p != player && !p.data.dead);
        if (enemy != null)
        {
            Vector3 aim = (enemy.transform.position - player.transform.position).normalized;
            // A unit vector pointing at the enemy, written both to the character data and to its
            // input.
            player.data.aimDirection = aim;
            player.data.input.aimDirection = aim;
            // A player aims with the mouse too: it rests on the enemy, where the game's camera shows it.
            Input.mousePresent = true;
            Input.mousePosition = MainCam.instance.cam.WorldToScreenPoint(enemy.transform.position);
            Gun gun = player.data.weaponHandler.gun;
            // Fires only when the gun reports ready, so fire rate and reload come from the gun's
            // own stats.
            if (gun.IsReady())
            {
                gun.Attack(0f);
            }
        }
        // Every projectile in the scene is checked on every step, once for each living player.
        foreach (ProjectileHit bullet in UnityEngine.Object.FindObjectsOfType<ProjectileHit>())
        {
            MoveTransform move = bullet.GetComponent<MoveTransform>();
            // Skips the player's own bullets and any projectile without a MoveTransform, since the
            // check below needs its velocity.
            if (bullet.ownPlayer == player || move == null)
            {
                continue;
            }
            Vector3 toPlayer = player.transform.position - bullet.transform.position;
            // Blocks when a bullet is within 2 units plus one step of travel and is moving toward
            // the player (a positive dot product). At velocity 50 the reach is 2 + 50 × 0.02 = 3
            // units. The break keeps it to one TryBlock per step.
            if (toPlayer.magnitude < 2f + move.velocity.magnitude * Program.Step && Vector3.Dot(toPlayer, move.velocity) > 0f)
            {
                player.data.block.TryBlock();
                break;
            }
        }
    }

    /// <summary>
    /// Prints each player's end state: cards, health, damage totals, respawns, size, gun and ammo
    /// stats, block stats, and the mod's components on the player.
    /// </summary>
    private static void Report(Player player)
    {
        CharacterData data = player.data;
        Gun gun = data.weaponHandler.gun;
        Block block = data.block;
        Console.WriteLine($"Player {player.playerID}: cards: " + string.Join(", ", data.currentCards.Select(c => c.cardName)));
        Console.WriteLine($"  health {data.health:0.#}/{data.maxHealth:0.#}, damage dealt {Get(dealt, player):0.#}, taken {Get(taken, player):0.#}, respawns left {data.stats.remainingRespawns}/{data.stats.respawns}, size {player.transform.localScale.x:0.##}");
        GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
        Console.WriteLine($"  gun: damage {gun.damage:0.##} x{gun.bulletDamageMultiplier:0.##}, attack speed {gun.attackSpeed:0.###}, projectiles {gun.numberOfProjectiles}, bursts {gun.bursts}, bullet speed {gun.projectileSpeed:0.##}, bounces {gun.reflects}, ammo {ammo.maxAmmo}, reload {ammo.ReloadTime():0.##}");
        Console.WriteLine($"  block: cooldown {block.Cooldown():0.##}, additional blocks {block.additionalBlocks}");
        Assembly mod = Host.Mod;
        // Only components whose type comes from the mod's assembly, grouped by type name; two
        // components of one type print as "Name x2".
        IEnumerable<string> components = player.GetComponentsInChildren<MonoBehaviour>()
            .Where(m => m.GetType().Assembly == mod)
            .GroupBy(m => m.GetType().Name)
            .Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key);
        Console.WriteLine("  mod components: " + string.Join(", ", components));
    }

    private static float Get(Dictionary<Player, float> sums, Player player)
    {
        float value;
        return sums.TryGetValue(player, out value) ? value : 0f;
    }

    public static void Log(string line)
    {
        // Prefixes the game time, right-aligned in six characters with two decimals, as in "
        // 3.40s player 0 blocks".
        Console.WriteLine($"{Time.time,6:0.00}s {line}");
    }

    public static void Add(Dictionary<Player, float> sums, Player player, float amount)
    {
        // A null player adds nothing, as when damage has no damaging player: the victim's taken
        // total still counts that damage.
        if (player != null)
        {
            sums[player] = Get(sums, player) + amount;
        }
    }
}

// The lines printed for each hit, block, heal, death and revive: postfixes on the game's own steps.
[HarmonyPatch(typeof(HealthHandler), "DoDamage")]
public static class LogDamage
{
    /// <summary>
    /// Keeps the health from before the hit in __state, which Harmony passes on to the Postfix.
    /// Resets diedDuringHit and sets inHit so that LogDeath holds back a death that happens during
    /// this hit.
    /// </summary>
    public static void Prefix(HealthHandler __instance, out float __state)
    {
        __state = __instance.GetComponent<CharacterData>().health;
        LogDeath.diedDuringHit = false;
        LogDeath.inHit = true;
    }

    public static void Postfix(HealthHandler __instance, float __state, Player damagingPlayer)
    {
        CharacterData data = __instance.GetComponent<CharacterData>();
        // After a death during the hit, the whole health from before the hit counts as lost: with
        // 30 health, a 50 damage hit logs 30, not 50.
        float lost = LogDeath.diedDuringHit ? __state : __state - data.health;
        LogDeath.inHit = false;
        // A hit that takes no health prints no hit line, but a held death line is still printed.
        if (lost <= 0f)
        {
            LogDeath.Flush();
            return;
        }
        // The loss goes to the victim's taken total and to the damaging player's dealt total.
        Match.Add(Match.taken, data.player, lost);
        Match.Add(Match.dealt, damagingPlayer, lost);
        string by = damagingPlayer == null ? "" : $" by player {damagingPlayer.playerID}";
        Match.Log($"player {data.player.playerID} hit{by}: {lost:0.#} damage, health {data.health:0.#}/{data.maxHealth:0.#}");
        // Flushed after the hit line, so a death line always follows the hit that caused it.
        LogDeath.Flush();
    }
}

[HarmonyPatch(typeof(HealthHandler), "Heal")]
public static class LogHeal
{
    public static void Prefix(HealthHandler __instance, out float __state)
    {
        __state = __instance.GetComponent<CharacterData>().health;
    }

    public static void Postfix(HealthHandler __instance, float __state)
    {
        CharacterData data = __instance.GetComponent<CharacterData>();
        // Only a real rise in health is logged; a heal at full health prints nothing.
        if (data.health > __state)
        {
            Match.Log($"player {data.player.playerID} heals {data.health - __state:0.#}, health {data.health:0.#}/{data.maxHealth:0.#}");
        }
    }
}

[HarmonyPatch(typeof(Block), "RPCA_DoBlock")]
public static class LogBlock
{
    public static void Postfix(Block __instance)
    {
        Match.Log($"player {__instance.GetComponent<Player>().playerID} blocks");
    }
}

[HarmonyPatch]
public static class LogDeath
{
    /// <summary>
    /// Set by Say, cleared by LogDamage.Prefix, and read by LogDamage.Postfix to decide how much
    /// damage the hit counts.
    /// </summary>
    public static bool diedDuringHit;
    public static bool inHit;
    /// <summary>
    /// Holds at most one line; a second death within the same hit replaces the first.
    /// </summary>
    private static string pending;

    // A death inside a hit is printed after the hit's line.
    private static void Say(string line)
    {
        diedDuringHit = true;
        if (inHit)
        {
            pending = line;
        }
        else
        {
            Match.Log(line);
        }
    }

    public static void Flush()
    {
        if (pending != null)
        {
            Match.Log(pending);
            pending = null;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
    [HarmonyPrefix]
    public static void Die(HealthHandler __instance)
    {
        CharacterData data = __instance.GetComponent<CharacterData>();
        // A player who is already dead gets no second death line.
        if (!data.dead)
        {
            Say($"player {data.player.playerID} dies");
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    [HarmonyPrefix]
    public static void Phoenix(HealthHandler __instance)
    {
        CharacterData data = __instance.GetComponent<CharacterData>();
        if (!data.dead)
        {
            // The prefix runs before the respawn is used, so one is taken off the count: a player
            // with 1 remaining prints "0 respawns left".
            Say($"player {data.player.playerID} dies and revives ({data.stats.remainingRespawns - 1} respawns left)");
        }
    }
}
