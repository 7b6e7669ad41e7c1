/*
 * Sets up a card mod for the game: it registers rarities and a card theme, applies Harmony
 * patches, builds every card, and hooks game-mode events to clear leftover state. Awake runs first
 * and creates the Harmony instance that Start later hands to AntiSlowExternalModsPatch. Start
 * resolves the named card categories, builds the cards, and registers the hooks. One second later
 * it tags every registered card with the "Non" complement of each gated category it lacks.
 * GameStart clears static manager state and adds fifteen gated categories to each player's
 * blacklist, while ResetEffects and ResetPointEffects clean up at game and point boundaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using HarmonyLib;
using DalbeVel.Cards;
using DalbeVel.Effects;
using DalbeVel.MonoBehaviors;
using DalbeVel.Patches;
using ModdingUtils.Extensions;
using ModdingUtils.Utils;
using RarityLib.Utils;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;


#pragma warning disable CS0618

namespace DalbeVel
{
    /// <summary>
    /// BepInEx loads this plugin only after every plugin listed here, and skips it if any of these
    /// hard dependencies is absent.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.moddingutils", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.cardchoicespawnuniquecardpatch", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("root.cardtheme.lib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("root.rarity.lib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rounds.cooldownui", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("root.classes.manager.reborn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rounds.willuwontu.gunchargepatch", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class DalbeVel : BaseUnityPlugin
    {
        /// <summary>
        /// The same id is used as the BepInEx plugin GUID and as the Harmony instance id, so every
        /// patch applied in this class is owned by this id.
        /// </summary>
        private const string ModId = "com.PelveZa.Rounds.GARRALOR";
        private const string ModName = "DalbeVel";

        /// <summary>
        /// Public so it can be read from outside; it also feeds the BepInPlugin attribute.
        /// </summary>
        public const string Version = "3.8.2";

        public const string ModInitials = "GARRALOR";
        /// <summary>
        /// Because this is a compile-time false, Log, LogWarning and LogError return at once and
        /// nothing reaches the BepInEx log until it is set to true.
        /// </summary>
        public const bool DebugLogs = false;

        /// <summary>
        /// Assigned first thing in Awake; with DebugLogs enabled, a call to the log helpers before
        /// Awake would dereference null.
        /// </summary>
        internal static ManualLogSource ModLogger;

        /// <summary>
        /// Every category field stays null until Start looks it up by name, so nothing may read
        /// these fields before Start has run.
        /// </summary>
        internal static CardCategory NonBalanceCard;
        internal static CardCategory BalanceCard;

        /// <summary>
        /// NonNecroCard is the complement of two categories at once: the delayed tagging pass adds
        /// it only to cards that are in neither NecroCard2 nor NecroCard3.
        /// </summary>
        internal static CardCategory NonNecroCard;
        internal static CardCategory NecroCard2;
        internal static CardCategory NecroCard3;

        /// <summary>
        /// ImmunityMasterCategory has no "Non" complement here; GameStart blacklists it together
        /// with ImmunityCards.
        /// </summary>
        internal static CardCategory NonImmunityCards;
        internal static CardCategory ImmunityCards;
        internal static CardCategory ImmunityMasterCategory;

        /// <summary>
        /// AuraMasterCategory, ArcFieldCategory and GravitySurgeCategory are only blacklisted at
        /// game start, while AuraCards also has the NonAuraCards complement.
        /// </summary>
        internal static CardCategory AuraMasterCategory;
        internal static CardCategory ArcFieldCategory;
        internal static CardCategory GravitySurgeCategory;
        internal static CardCategory NonAuraCards;
        internal static CardCategory AuraCards;

        /// <summary>
        /// Like ScorchCategory and PhoenixSurgeCategory below, this category is only blacklisted at
        /// game start and has no complement.
        /// </summary>
        internal static CardCategory RollbackCategory;

        internal static CardCategory ScorchCategory;
        internal static CardCategory PhoenixSurgeCategory;

        /// <summary>
        /// ResetCards, ElasticSubCards and BloodPactSubCards each pair with a "Non" category added
        /// by the delayed tagging pass in Start.
        /// </summary>
        internal static CardCategory ResetCards;
        internal static CardCategory NonResetCards;

        internal static CardCategory ElasticSubCards;
        internal static CardCategory NonElasticCards;
        /// <summary>
        /// ElasticClassCategory and BloodPactClassCategory are resolved in Start, but this class
        /// neither tags cards with them nor blacklists them.
        /// </summary>
        internal static CardCategory ElasticClassCategory;

        internal static CardCategory BloodPactClassCategory;
        internal static CardCategory BloodPactSubCards;
        internal static CardCategory NonBloodPactCards;

        /// <summary>
        /// Created in Awake and reused in Start, so the extra patches from
        /// AntiSlowExternalModsPatch go through the same Harmony id.
        /// </summary>
        private Harmony harmony;

        /// <summary>
        /// Writes an info line only when DebugLogs is true; the warning and error variants below
        /// follow the same gate.
        /// </summary>
        public static void Log(string msg)
        {
            if (!DebugLogs)
                return;

            ModLogger.LogInfo(msg);
        }

        public static void LogWarning(string msg)
        {
            if (!DebugLogs)
                return;

            ModLogger.LogWarning(msg);
        }

        public static void LogError(string msg)
        {
            if (!DebugLogs)
                return;

            ModLogger.LogError(msg);
        }

        /// <summary>
        /// Collects the CardInfo of every card built with the hidden-card callback in Start,
        /// alongside their registration with ModdingUtils; it is static and is never cleared here.
        /// </summary>
        public static List<CardInfo> hiddenCards = new List<CardInfo>();

        /// <summary>
        /// Set in Start, not Awake, so it is null during Awake; the delayed tagging call in Start
        /// goes through it and therefore comes after the assignment.
        /// </summary>
        public static DalbeVel instance { get; private set; }

        /// <summary>
        /// Unity calls Awake before Start, which lets Start rely on harmony and ModLogger being
        /// set.
        /// </summary>
        void Awake()
        {
            ModLogger = Logger;

            // Registers a rarity named "Hidden" with relative weight 1f; its first colour is the
            // same as the targetColor of the "Hidden" card theme below.
            RarityUtils.AddRarity(
                "Hidden",
                1f,
                new Color(0.85f, 0.50f, 0.35f),
                new Color(0.45f, 0.25f, 0.15f)
            );

            // Pairs the "Hidden" name with a dark background and the same orange-brown target
            // colour used by the Hidden rarity.
            CardThemeLib.CardThemeLib.instance.CreateOrGetType(
                "Hidden",
                new CardThemeColor
                {
                    bgColor = new Color(0.15f, 0.10f, 0.08f),
                    targetColor = new Color(0.85f, 0.50f, 0.35f)
                }
            );

            // A separate rarity for the Necronomicon cards, weight 0.11f, with the same red for
            // both colours.
            RarityUtils.AddRarity(
                "NecroCards",
                0.11f,
                new Color(0.96f, 0.188f, 0.188f),
                new Color(0.96f, 0.188f, 0.188f)
            );

            // PatchAll with no arguments applies every Harmony patch class in this assembly under
            // ModId.
            harmony = new Harmony(ModId);
            harmony.PatchAll();
        }

        void Start()
        {
            // Bundles are preloaded before any BuildCard call in this method.
            Assets.PreloadBundles();
            // Uses the Harmony instance created in Awake, which is non-null here because Awake has
            // already run.
            AntiSlowExternalModsPatch.ApplyPatches(harmony);

            // Each category is fetched by its string name from CustomCardCategories, so these
            // strings must match the names used wherever the same categories are looked up.
            NonNecroCard =
                CustomCardCategories.instance.CardCategory("NonNecroCard");

            NecroCard2 =
                CustomCardCategories.instance.CardCategory("NecroCard2");

            NecroCard3 =
                CustomCardCategories.instance.CardCategory("NecroCard3");

            NonBalanceCard =
                CustomCardCategories.instance.CardCategory("NonBalanceCard");

            BalanceCard =
                CustomCardCategories.instance.CardCategory("BalanceCard");

            NonImmunityCards =
                CustomCardCategories.instance.CardCategory("NonImmunityCards");

            ImmunityCards =
                CustomCardCategories.instance.CardCategory("ImmunityCards");

            ImmunityMasterCategory =
                CustomCardCategories.instance.CardCategory("ImmunityMasterCategory");

            AuraMasterCategory =
                CustomCardCategories.instance.CardCategory("AuraMasterCategory");

            ArcFieldCategory =
                CustomCardCategories.instance.CardCategory("ArcFieldCategory");

            GravitySurgeCategory =
                CustomCardCategories.instance.CardCategory("GravitySurgeCategory");

            NonAuraCards =
                CustomCardCategories.instance.CardCategory("NonAuraCards");

            AuraCards =
                CustomCardCategories.instance.CardCategory("AuraCards");

            RollbackCategory =
                CustomCardCategories.instance.CardCategory("RollbackCategory");

            ScorchCategory =
                CustomCardCategories.instance.CardCategory("ScorchCategory");

            PhoenixSurgeCategory =
                CustomCardCategories.instance.CardCategory("PhoenixSurgeCategory");

            ResetCards =
                CustomCardCategories.instance.CardCategory("ResetCards");

            NonResetCards =
                CustomCardCategories.instance.CardCategory("NonResetCards");

            ElasticSubCards =
                CustomCardCategories.instance.CardCategory("ElasticSubCards");

            NonElasticCards =
                CustomCardCategories.instance.CardCategory("NonElasticCards");

            ElasticClassCategory =
                CustomCardCategories.instance.CardCategory("ElasticClassCategory");

            BloodPactClassCategory =
                CustomCardCategories.instance.CardCategory("BloodPactClassCategory");

            BloodPactSubCards =
                CustomCardCategories.instance.CardCategory("BloodPactSubCards");

            NonBloodPactCards =
                CustomCardCategories.instance.CardCategory("NonBloodPactCards");

            // Must be set before the ExecuteAfterSeconds call at the end of Start, which is
            // invoked through instance.
            instance = this;

            // GameStart calls this again at the start of every game.
            DeathDefyHandler.RegisterHooks();

            // The callback receives the built CardInfo, registers it as hidden with ModdingUtils,
            // and records it in hiddenCards; each boss debuff card below is built the same way.
            CustomCard.BuildCard<WeakenedBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SoftRicochetBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<ColdWaterBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<HeavyHandsBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<OverheatedBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<DeathSentenceBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BrokenBurstBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BloodRotBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SlowStepBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SuppressionBossDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            // Non-boss counterparts of the ten debuffs above, registered as hidden in the same
            // way.
            CustomCard.BuildCard<WeakenedDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SoftRicochetDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<ColdWaterDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<HeavyHandsDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<OverheatedDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<DeathSentenceDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BrokenBurstDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BloodRotDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SlowStepDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<SuppressionDebuffCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });


            // The seven AmmoDrop bonus cards are hidden as well, through the same callback.
            CustomCard.BuildCard<AmmoDrop_Bonus_1>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_2>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_3>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_4>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_5>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_6>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            CustomCard.BuildCard<AmmoDrop_Bonus_7>(
                cardInfo =>
                {
                    ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                    hiddenCards.Add(cardInfo);
                }
            );

            // Cards built without a callback are not passed to AddHiddenCard here.
            CustomCard.BuildCard<KineticArmorCard>();
            CustomCard.BuildCard<SwapStrikeCard>();
            CustomCard.BuildCard<FalloffForceCard>();
            CustomCard.BuildCard<OrionStarsCard>();
            CustomCard.BuildCard<SurpriseGiftCard>();

            CustomCard.BuildCard<LootRunnerCard>();

            CustomCard.BuildCard<DuplicateCard>();

            CustomCard.BuildCard<TrafficLightCard>();
            CustomCard.BuildCard<AmmoDropCard>();
            CustomCard.BuildCard<RicochetPowerCard>();
            CustomCard.BuildCard<PlanetCard>();
            CustomCard.BuildCard<BlazingTrailCard>();
            CustomCard.BuildCard<ScorchCard>();
            CustomCard.BuildCard<SoulPiercerCard>();
            CustomCard.BuildCard<DeathDefyCard>();
            CustomCard.BuildCard<VeilbornCard>();
            CustomCard.BuildCard<FadeoutCard>();
            CustomCard.BuildCard<ExtendedGuardCard>();

            CustomCard.BuildCard<ExecutionerCard>();
            CustomCard.BuildCard<ReaperCard>();
            CustomCard.BuildCard<HydraBreathCard>();
            CustomCard.BuildCard<ScorpionCard>();
            CustomCard.BuildCard<SunStrikeCard>();
            CustomCard.BuildCard<BounceSplitCard>();
            CustomCard.BuildCard<VengefulSparkCard>();
            CustomCard.BuildCard<LifeBetCard>();
            CustomCard.BuildCard<HexReboundCard>();
            CustomCard.BuildCard<SkadiCard>();
            CustomCard.BuildCard<FinisherCard>();
            CustomCard.BuildCard<SidePortalCard>();
            CustomCard.BuildCard<ThunderCoreCard>();
            CustomCard.BuildCard<EarthspearsCard>();
            CustomCard.BuildCard<DancerCard>();
            CustomCard.BuildCard<AegisCard>();
            CustomCard.BuildCard<BombermanCard>();
            CustomCard.BuildCard<BerserkerCard>();
            CustomCard.BuildCard<LastChanceCard>();

            // Unlike the non-hidden cards around it, PhoenixSurgeCard is registered as hidden.
            CustomCard.BuildCard<PhoenixSurgeCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            // These callbacks do not hide the card; they store its CardInfo in the card class's
            // static cardInfoSelf so other code can refer to the built card.
            CustomCard.BuildCard<ArcFieldCard>(cardInfo =>
            {
                ArcFieldCard.cardInfoSelf = cardInfo;
            });

            CustomCard.BuildCard<GravitySurgeCard>(cardInfo =>
            {
                GravitySurgeCard.cardInfoSelf = cardInfo;
            });

            CustomCard.BuildCard<BacktrackCard>(cardInfo =>
            {
                BacktrackCard.cardInfoSelf = cardInfo;
            });

            CustomCard.BuildCard<RollbackCard>();
            CustomCard.BuildCard<DominionCard>();

            // One aura card for each of the ten debuffs built earlier.
            CustomCard.BuildCard<AuraWeakeningCard>();
            CustomCard.BuildCard<AuraSoftRicochetCard>();
            CustomCard.BuildCard<AuraColdWaterCard>();
            CustomCard.BuildCard<AuraHeavyHandsCard>();
            CustomCard.BuildCard<AuraOverheatedCard>();
            CustomCard.BuildCard<AuraDeathSentenceCard>();
            CustomCard.BuildCard<AuraBrokenBurstCard>();
            CustomCard.BuildCard<AuraBloodRotCard>();
            CustomCard.BuildCard<AuraSlowStepCard>();
            CustomCard.BuildCard<AuraSuppressionCard>();

            // CalibrateCard is built before its fifteen stat variants, and its ExtraPicks is
            // hooked to pick end below.
            CustomCard.BuildCard<CalibrateCard>();

            CustomCard.BuildCard<CalibrateBulletSpreadCard>();
            CustomCard.BuildCard<CalibrateSizeCard>();
            CustomCard.BuildCard<CalibrateBouncesCard>();
            CustomCard.BuildCard<CalibrateMovementSpeedCard>();
            CustomCard.BuildCard<CalibrateDamageCard>();
            CustomCard.BuildCard<CalibrateAmmoCard>();
            CustomCard.BuildCard<CalibrateBulletRangeCard>();
            CustomCard.BuildCard<CalibrateBulletSpeedCard>();
            CustomCard.BuildCard<CalibrateReloadSpeedCard>();
            CustomCard.BuildCard<CalibrateBlockCooldownCard>();
            CustomCard.BuildCard<CalibrateBulletGravityCard>();
            CustomCard.BuildCard<CalibrateJumpHeightCard>();
            CustomCard.BuildCard<CalibrateHPCard>();
            CustomCard.BuildCard<CalibrateAttackSpeedCard>();
            CustomCard.BuildCard<CalibrateGravityCard>();

            // ImmunizeCard, the seven immunity cards after it, and ImmunityControlledFireCard,
            // which also stores its CardInfo in cardInfoSelf.
            CustomCard.BuildCard<ImmunizeCard>();

            CustomCard.BuildCard<ImmunityMomentumCard>();
            CustomCard.BuildCard<ImmunityUnstoppableCard>();
            CustomCard.BuildCard<ImmunityRootedCard>();
            CustomCard.BuildCard<ImmunitySonicRiotCard>();
            CustomCard.BuildCard<ImmunitySafetyDetonatorCard>();
            CustomCard.BuildCard<ImmunityAntiRadarCard>();
            CustomCard.BuildCard<ImmunityBorderlineCard>();

            CustomCard.BuildCard<ImmunityControlledFireCard>(cardInfo =>
            {
                ImmunityControlledFireCard.cardInfoSelf = cardInfo;
            });

            // BloodPactCard, the offering card whose ExtraPicks is hooked below, then the BP
            // sub-cards.
            CustomCard.BuildCard<BloodPactCard>();

            CustomCard.BuildCard<BloodPactOfferingCard>();

            CustomCard.BuildCard<BPBloodEdgeCard>();
            CustomCard.BuildCard<BPBloodTempoCard>();
            CustomCard.BuildCard<BPBloodRushCard>();
            CustomCard.BuildCard<BPBloodSurgeCard>();
            CustomCard.BuildCard<BPBloodFlowCard>();
            CustomCard.BuildCard<BPBloodGuardCard>();
            CustomCard.BuildCard<BPBloodLeechCard>();
            CustomCard.BuildCard<BPBloodMendCard>();
            CustomCard.BuildCard<BPBloodReflexCard>();
            CustomCard.BuildCard<BPBloodHungerCard>();

            CustomCard.BuildCard<BPOverdrawCard>();
            CustomCard.BuildCard<BPExecuteCard>();
            CustomCard.BuildCard<BPChainCard>();
            CustomCard.BuildCard<BPSealCard>();

            // ElasticCard, the charge card whose ExtraPicks is hooked below, then the Elastic
            // sub-cards.
            CustomCard.BuildCard<ElasticCard>();

            CustomCard.BuildCard<ElasticChargeCard>();

            CustomCard.BuildCard<ElasticPainFuelCard>();
            CustomCard.BuildCard<ElasticReflexCard>();
            CustomCard.BuildCard<ElasticParryCard>();
            CustomCard.BuildCard<ElasticFuryCard>();
            CustomCard.BuildCard<ElasticHasteCard>();
            CustomCard.BuildCard<ElasticSurgeCard>();
            CustomCard.BuildCard<ElasticPressureCard>();
            CustomCard.BuildCard<ElasticRecoupCard>();
            CustomCard.BuildCard<ElasticCadenceCard>();
            CustomCard.BuildCard<ElasticZenCard>();
            CustomCard.BuildCard<ElasticFrenzyCard>();
            CustomCard.BuildCard<ElasticBloodrushCard>();
            CustomCard.BuildCard<ElasticAccelerateCard>();
            CustomCard.BuildCard<ElasticQuickenCard>();
            CustomCard.BuildCard<ElasticRapidCard>();
            CustomCard.BuildCard<ElasticDevourCard>();
            CustomCard.BuildCard<ElasticTempoCard>();
            CustomCard.BuildCard<ElasticAegisCard>();
            CustomCard.BuildCard<ElasticRushCard>();

            CustomCard.BuildCard<StepBackCard>();

            // The blessing and curse results are hidden, while BlackPillCard itself is built
            // normally.
            CustomCard.BuildCard<BlackPillBlessingCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BlackPillCurseCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BlackPillCard>();
            CustomCard.BuildCard<GymBossCard>();

            CustomCard.BuildCard<TakeAimCard>();

            CustomCard.BuildCard<NothingCard>();
            CustomCard.BuildCard<ItBecomesAllCard>();
            CustomCard.BuildCard<FragileStrengthCard>();
            // AllCard and SomethingCard are hidden, while NothingCard, ItBecomesAllCard and
            // FragileStrengthCard before them are not.
            CustomCard.BuildCard<AllCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });
            CustomCard.BuildCard<SomethingCard>(cardInfo =>
            {
                ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
                hiddenCards.Add(cardInfo);
            });

            CustomCard.BuildCard<BulletTeleporterCard>();
            CustomCard.BuildCard<ComeToMeCard>();
            CustomCard.BuildCard<DestroyerCard>();
            CustomCard.BuildCard<FriendlyBounceCard>();
            CustomCard.BuildCard<JumperCard>();
            CustomCard.BuildCard<MinigunCard>();
            CustomCard.BuildCard<PhoenixCard>();
            CustomCard.BuildCard<HealMeCard>();
            CustomCard.BuildCard<KamikazeCard>();
            CustomCard.BuildCard<RandomTeleportCard>();
            CustomCard.BuildCard<SmallButToughCard>();
            CustomCard.BuildCard<SpeedDemonCard>();
            CustomCard.BuildCard<SprayCard>();
            CustomCard.BuildCard<TankCard>();
            CustomCard.BuildCard<ThornShieldCard>();
            CustomCard.BuildCard<ChessPawn>();
            CustomCard.BuildCard<ChessKnightCard>();
            CustomCard.BuildCard<ChessRookCard>();
            CustomCard.BuildCard<ChessBishopCard>();
            CustomCard.BuildCard<ChessQueenCard>();
            CustomCard.BuildCard<NARCISSISM>();
            CustomCard.BuildCard<UnstableGunCard>();
            CustomCard.BuildCard<VampireCastleCard>();
            CustomCard.BuildCard<OneShotManCard>();
            CustomCard.BuildCard<DrillHands>();
            CustomCard.BuildCard<BounceConverter>();
            CustomCard.BuildCard<PhenomenalBalance>();
            CustomCard.BuildCard<BalanceBlock>();
            CustomCard.BuildCard<BalanceHitman>();
            CustomCard.BuildCard<BalanceBullets>();
            CustomCard.BuildCard<BalanceMayhem>();
            CustomCard.BuildCard<BalanceReload>();
            CustomCard.BuildCard<BalanceSpeed>();
            CustomCard.BuildCard<BalanceTank>();

            // Necronomicon cards; the II and III variants belong to NecroCard2 and NecroCard3,
            // which GameStart blacklists.
            CustomCard.BuildCard<Necronomicon_I>();
            CustomCard.BuildCard<Necronomicon_II>();
            CustomCard.BuildCard<Necronomicon_II_b>();
            CustomCard.BuildCard<Necronomicon_II_c>();
            CustomCard.BuildCard<Necronomicon_II_d>();
            CustomCard.BuildCard<Necronomicon_II_e>();
            CustomCard.BuildCard<Necronomicon_III>();
            CustomCard.BuildCard<Necronomicon_III_b>();
            CustomCard.BuildCard<Necronomicon_III_c>();
            CustomCard.BuildCard<Necronomicon_III_d>();
            CustomCard.BuildCard<Necronomicon_III_e>();

            // Six pick-end hooks, one per card family, each running that card class's ExtraPicks
            // coroutine after a player's pick phase ends.
            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => BloodPactOfferingCard.ExtraPicks()
            );

            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => ElasticChargeCard.ExtraPicks()
            );

            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => CalibrateCard.ExtraPicks()
            );

            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => ImmunizeCard.ExtraPicks()
            );

            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => DominionCard.ExtraPicks()
            );

            GameModeManager.AddHook(
                GameModeHooks.HookPlayerPickEnd,
                gm => PhenomenalBalance.ExtraPicks()
            );

            // GameStart and ResetEffects are both attached to game start, and ResetEffects is
            // attached to game end as well, so that cleanup runs on both sides of a game.
            GameModeManager.AddHook(
                GameModeHooks.HookGameStart,
                GameStart
            );

            GameModeManager.AddHook(
                GameModeHooks.HookGameEnd,
                ResetEffects
            );

            GameModeManager.AddHook(
                GameModeHooks.HookGameStart,
                ResetEffects
            );

            // RepairAllEffects is passed as a method group, so it already has the hook's handler
            // signature, while the LootRunner call is wrapped in a lambda that ignores the
            // handler.
            GameModeManager.AddHook(
                GameModeHooks.HookBattleStart,
                BlazingTrailCard.RepairAllEffects
            );

            GameModeManager.AddHook(
                GameModeHooks.HookBattleStart,
                _ => LootRunnerManager.StartPointEffects()
            );

            // Runs at the end of every point and destroys the effect objects left behind by that
            // point.
            GameModeManager.AddHook(
                GameModeHooks.HookPointEnd,
                ResetPointEffects
            );

            // Delayed by one second so that cards registered by other plugins are in
            // CardManager.cards too; the pass runs once, so cards added later are not tagged.
            instance.ExecuteAfterSeconds(1f, () =>
            {
                // For each gated category a card lacks, it gains the matching "Non" category; a
                // card in none of them ends up with all seven, while a card in AuraCards gets the
                // other six but not NonAuraCards.
                foreach (var card in CardManager.cards.Values)
                {
                    if (!card.cardInfo.categories.Contains(ImmunityCards))
                    {
                        // HarmonyLib's AddToArray returns a new array rather than changing the
                        // existing one, which is why the result is assigned back to categories.
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonImmunityCards);
                    }

                    if (!card.cardInfo.categories.Contains(AuraCards))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonAuraCards);
                    }

                    if (!card.cardInfo.categories.Contains(ResetCards))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonResetCards);
                    }

                    if (!card.cardInfo.categories.Contains(ElasticSubCards))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonElasticCards);
                    }

                    if (!card.cardInfo.categories.Contains(BloodPactSubCards))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonBloodPactCards);
                    }

                    // A card in NecroCard2 or NecroCard3 (or both) is skipped, and only a card in
                    // neither gets NonNecroCard.
                    if (!card.cardInfo.categories.Contains(NecroCard2) &&
                        !card.cardInfo.categories.Contains(NecroCard3))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonNecroCard);
                    }

                    if (!card.cardInfo.categories.Contains(BalanceCard))
                    {
                        card.cardInfo.categories =
                            card.cardInfo.categories.AddToArray(NonBalanceCard);
                    }
                }
            });
        }

        /// <summary>
        /// Runs at game start and at game end; it clears manager state and strips NothingMono
        /// components, then ends at once through yield break.
        /// </summary>
        private IEnumerator ResetEffects(IGameModeHandler gm)
        {
            NothingTimerManager.ClearAll();
            LootRunnerManager.ClearPointEffects();
            DestroyerChunkManager.ResetAllLocal();
            BounceSplitEffect.ClearActiveSplitCopies();
            // DestroyAll removes only the NothingMono component, not the GameObject it sits on.
            DestroyAll<NothingMono>();
            yield break;
        }

        /// <summary>
        /// Per-point cleanup: DestroyAll removes just the component, while DestroyGameObjectsWith
        /// removes the whole GameObject that carries it.
        /// </summary>
        private IEnumerator ResetPointEffects(IGameModeHandler gm)
        {
            DestroyAll<NothingMono>();
            DestroyAll<TeleportGhostEffect>();
            DestroyAll<TeleportWaveEffect>();
            DestroyAll<CircleWaveEffect>();
            DestroyGameObjectsWith<EarthspearsEffectRunner>();
            DestroyAll<ReaperSoulEffect>();
            // Vengeful spark effects are not destroyed; each one is told that a new round is
            // starting.
            ResetVengefulSparkEffects();
            DestroyAll<ExecutionerBullet>();
            DestroyAll<LastChanceBulletMono>();
            ClearSunStrikeEffects();
            BombermanMine.ClearAllLocal();
            LootRunnerManager.ClearPointEffects();
            DestroyerChunkManager.ResetAllLocal();
            BounceSplitEffect.ClearActiveSplitCopies();
            yield break;
        }

        /// <summary>
        /// Finds every active VengefulSparkEffect and calls OnRoundStart on each non-null entry.
        /// </summary>
        private void ResetVengefulSparkEffects()
        {
            VengefulSparkEffect[] effects =
                UnityEngine.Object.FindObjectsOfType<VengefulSparkEffect>();

            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i] != null)
                    effects[i].OnRoundStart();
            }
        }

        /// <summary>
        /// Destroys the GameObjects of the three Sun Strike effect types, then any leftover objects
        /// named with the Sun Strike prefix.
        /// </summary>
        private void ClearSunStrikeEffects()
        {
            DestroyGameObjectsWith<SunStrikeWarningEffect>();
            DestroyGameObjectsWith<SunStrikeImpactEffect>();
            DestroyGameObjectsWith<SunStrikeAfterglowEffect>();

            // Catches every object whose name starts with "SunStrike_", whether or not it carries
            // one of the three components above.
            DestroyNamedSunStrikeObjects();
        }

        /// <summary>
        /// FindObjectsOfType returns only active, loaded objects, so inactive instances of T
        /// survive this call.
        /// </summary>
        private void DestroyAll<T>() where T : UnityEngine.Object
        {
            T[] objects = UnityEngine.Object.FindObjectsOfType<T>();

            for (int i = objects.Length - 1; i >= 0; i--)
            {
                // Object.Destroy is deferred until the end of the frame, so the objects stay in
                // the array while the loop runs.
                UnityEngine.Object.Destroy(objects[i]);
            }
        }

        /// <summary>
        /// Destroys the whole GameObject of each active component of type T, not just the
        /// component.
        /// </summary>
        private void DestroyGameObjectsWith<T>() where T : Component
        {
            T[] objects = UnityEngine.Object.FindObjectsOfType<T>();

            for (int i = objects.Length - 1; i >= 0; i--)
            {
                // Skips entries that compare equal to null, as Unity objects do once they are
                // destroyed.
                if (objects[i] != null)
                {
                    UnityEngine.Object.Destroy(objects[i].gameObject);
                }
            }
        }

        /// <summary>
        /// Scans every active GameObject in the scene on each call, so its cost grows with the
        /// number of scene objects.
        /// </summary>
        private void DestroyNamedSunStrikeObjects()
        {
            GameObject[] objects = UnityEngine.Object.FindObjectsOfType<GameObject>();

            for (int i = objects.Length - 1; i >= 0; i--)
            {
                GameObject go = objects[i];

                if (go == null)
                    continue;

                // An ordinal comparison is case-sensitive and culture-independent, so
                // "sunstrike_x" would not match.
                if (go.name.StartsWith("SunStrike_", StringComparison.Ordinal))
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
        }

        /// <summary>
        /// Runs at every game start: it clears static state, resets each player's GravitySurgeMono,
        /// blacklists fifteen gated categories for each player, adds a GARRALORBalanceMono, then
        /// registers the DeathDefy hooks again.
        /// </summary>
        IEnumerator GameStart(IGameModeHandler gm)
        {
            ImmunityAntiRadarCard.ClearCache();
            DeathDefyMono.ClearStaticData();
            PhoenixSurgeMono.ClearStaticData();
            VeilbornHandler.ClearStaticState();
            Phoenix20Handler.ClearStaticState();
            ExecutionerMono.ClearPendingExecutions();
            BurnEffectManager.ClearAll();
            NothingTimerManager.ClearAll();
            LootRunnerManager.ClearPointEffects();
            BombermanMine.ClearAllLocal();
            DestroyerChunkManager.ResetAllLocal();
            OneCutManager.Reset();
            BounceSplitEffect.ClearActiveSplitCopies();

            foreach (var player in PlayerManager.instance.players)
            {
                // Players without a GravitySurgeMono are skipped.
                GravitySurgeMono gravity =
                    player.GetComponent<GravitySurgeMono>();

                if (gravity != null)
                {
                    gravity.ResetState();
                }

                // Each category is added only when not already present, so the blacklist holds one
                // entry per category however many games are started.
                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(
                    ImmunityCards))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(ImmunityCards);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(ImmunityMasterCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(ImmunityMasterCategory);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(ArcFieldCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(ArcFieldCategory);
                }

                if (!player.data.stats.GetAdditionalData()
                .blacklistedCategories.Contains(GravitySurgeCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(GravitySurgeCategory);
                }

                if (!player.data.stats.GetAdditionalData()
                    .blacklistedCategories.Contains(AuraCards))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(AuraCards);
                }

                if (!player.data.stats.GetAdditionalData()
                    .blacklistedCategories.Contains(AuraMasterCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(AuraMasterCategory);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(
                    RollbackCategory))
                {
                    player.data.stats.GetAdditionalData().blacklistedCategories.Add(
                        RollbackCategory
                    );
                }

                if (!player.data.stats.GetAdditionalData()
                    .blacklistedCategories.Contains(ScorchCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(ScorchCategory);
                }

                if (!player.data.stats.GetAdditionalData()
                    .blacklistedCategories.Contains(PhoenixSurgeCategory))
                {
                    player.data.stats.GetAdditionalData()
                        .blacklistedCategories.Add(PhoenixSurgeCategory);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(
                    ResetCards))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(ResetCards);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(
                    ElasticSubCards))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(ElasticSubCards);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(
                BloodPactSubCards))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(BloodPactSubCards);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(NecroCard2))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(NecroCard2);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(NecroCard3))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(NecroCard3);
                }

                if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(BalanceCard))
                {
                    player.data.stats
                        .GetAdditionalData()
                        .blacklistedCategories.Add(BalanceCard);
                }

                // Adds a GARRALORBalanceMono to each player's GameObject on every game start.
                player.gameObject.AddComponent<GARRALORBalanceMono>();
            }

                // Runs after the player loop, repeating the registration already done in Start.
                DeathDefyHandler.RegisterHooks();
            // The coroutine does all its work in one step and yields nothing.
            yield break;
        }
    }
}
