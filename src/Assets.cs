/*
 * Loads up to five Unity asset bundles once, then serves card art prefabs, sprites and audio clips
 * from them through static read-only properties. LoadBundles first reuses any bundle already
 * loaded under a matching name, then loads the rest from resources embedded in DalbeVel's
 * assembly. A latch field limits it to a single pass per process. Each property hands its bundle
 * field, the bundle name and an asset name to one of three SafeLoad methods, which check a
 * per-type cache keyed "bundle:asset", load on a miss, and turn a missing asset or an exception
 * into a logged null. A property reads its bundle field before the SafeLoad method triggers
 * LoadBundles, so PreloadBundles has to run first for the first read to get anything but null.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Jotunn.Utils;

namespace DalbeVel
{
    /// <summary>
    /// Static-only holder. Every bundle field, the latch and all three caches are shared by all
    /// callers, and nothing here ever resets them.
    /// </summary>
    internal class Assets
    {
        // Bundle asset loaders
        private const string BUNDLE_IS   = "isbundle";
        /// <summary>
        /// Each bundle constant is used three ways: it is compared with the name of bundles already
        /// loaded, passed as the resource name to the loader, and used as the first half of every
        /// cache key. Changing one therefore changes all three uses together.
        /// </summary>
        private const string BUNDLE_IS_V2 = "isbundlev2";
        private const string BUNDLE_DRON = "dron-asset-2";
        private const string BUNDLE_GARRALOR = "myasset";
        private const string BUNDLE_BELTAVIK = "beltavik";
        /// <summary>
        /// A bundle field stays null if its bundle was neither already loaded nor loadable from
        /// resources. Properties that read a null field return null and do not throw.
        /// </summary>
        private static AssetBundle _bundle;
        private static AssetBundle _bundle2;
        private static AssetBundle _bundleDron;
        private static AssetBundle _bundleGARRALOR;
        private static AssetBundle _bundleBELTAVIK;
        /// <summary>
        /// The latch is set at the start of the first LoadBundles call, not after a successful
        /// load. A bundle that fails once is never retried for the rest of the process, and every
        /// property that reads it keeps returning null.
        /// </summary>
        private static bool _loadAttempted = false;

        // Cache to avoid reloading the same asset multiple times
        private static readonly Dictionary<string, GameObject> _assetCache = new Dictionary<string, GameObject>();
        /// <summary>
        /// The sprite and audio caches are separate from the GameObject cache, so the same
        /// "bundle:asset" key can hold a prefab in one and a sprite in another without clashing.
        /// Entries are only added when a load returns a non-null asset.
        /// </summary>
        private static readonly Dictionary<string, Sprite> _spriteCache = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, AudioClip> _audioCache = new Dictionary<string, AudioClip>();

        /// <summary>
        /// This is the public entry for the one-time load. Calling it again does nothing because of
        /// the latch. Calling it before any property is read lets that first read receive a filled
        /// bundle field.
        /// </summary>
        public static void PreloadBundles() => LoadBundles();

        private static void LoadBundles()
        {
            // Returns at once on every call after the first, whether or not the first call managed
            // to load any bundle.
            if (_loadAttempted) return;
            // The latch is set before any work, so neither a later call nor a SafeLoad method
            // re-runs the scan or the loads below, even when some of them failed.
            _loadAttempted = true;

            // Scan already-loaded bundles first (safe)
            var loaded = AssetBundle.GetAllLoadedAssetBundles();
            // Reuses bundles that are already in memory, because Unity will not load a second copy
            // of a bundle that is already loaded. The checks are separate ifs, not else-ifs. The
            // names differ, so each bundle matches at most one field. If two loaded bundles share
            // a name, the one enumerated later overwrites the earlier one.
            foreach (var b in loaded)
            {
                if (b.name == BUNDLE_IS)         { _bundle   = b; DalbeVel.Log("[GARRALOR][Assets] isbundle already loaded, reusing");      }
                if (b.name == BUNDLE_IS_V2)      { _bundle2  = b; DalbeVel.Log("[GARRALOR][Assets] isbundlev2 already loaded, reusing");    }
                if (b.name == BUNDLE_DRON)       { _bundleDron = b; DalbeVel.Log("[GARRALOR][Assets] dron-asset-2 already loaded, reusing");}
                if (b.name == BUNDLE_GARRALOR)       { _bundleGARRALOR = b; DalbeVel.Log("[GARRALOR][Assets] myasset already loaded, reusing"); }
                if (b.name == BUNDLE_BELTAVIK)       { _bundleBELTAVIK = b; DalbeVel.Log("[GARRALOR][Assets] beltavik already loaded, reusing"); }
            }

            // Only load from resources if not already in memory
            if (_bundle == null)
            {
                // Loads the bundle from resources embedded in the assembly that defines DalbeVel,
                // using Jotunn's AssetUtils. An exception is logged with its message only, and the
                // field stays null.
                try { _bundle = AssetUtils.LoadAssetBundleFromResources(BUNDLE_IS, typeof(DalbeVel).Assembly); }
                catch (Exception e) { DalbeVel.LogError("[GARRALOR][Assets] FAILED to load isbundle: " + e.Message); }
            }

            // Each bundle has its own try block. A failure loading one bundle does not stop the
            // loads that follow, and each failure is logged under its own name.
            if (_bundle2 == null)
            {
                try { _bundle2 = AssetUtils.LoadAssetBundleFromResources(BUNDLE_IS_V2, typeof(DalbeVel).Assembly); }
                catch (Exception e) { DalbeVel.LogError("[GARRALOR][Assets] FAILED to load isbundlev2: " + e.Message); }
            }
            
            // Same pattern for dron-asset-2. It is skipped when the scan above already filled the
            // field, which avoids a second load of a bundle that is in memory.
            if (_bundleDron == null)
            {
            try { _bundleDron = AssetUtils.LoadAssetBundleFromResources(BUNDLE_DRON, typeof(DalbeVel).Assembly); }
            catch (Exception e) { DalbeVel.LogError("[GARRALOR][Assets] FAILED to load dron-asset-2: " + e.Message); }
            }

            // The myasset bundle goes into _bundleGARRALOR. Both the GARRALOR card properties and
            // the five DemRes clips read that field.
            if (_bundleGARRALOR == null)
            {
                try { _bundleGARRALOR = AssetUtils.LoadAssetBundleFromResources(BUNDLE_GARRALOR, typeof(DalbeVel).Assembly); }
                catch (Exception e) { DalbeVel.LogError("[GARRALOR][Assets] FAILED to load myasset: " + e.Message); }
            }

            // The beltavik bundle backs the largest group of properties plus the scorpion clip. If
            // it fails here, every one of them returns null for the rest of the process.
            if (_bundleBELTAVIK == null)
            {
                try { _bundleBELTAVIK = AssetUtils.LoadAssetBundleFromResources(BUNDLE_BELTAVIK, typeof(DalbeVel).Assembly); }
                catch (Exception e) { DalbeVel.LogError("[GARRALOR][Assets] FAILED to load beltavik: " + e.Message); }
            }
        }

        /// <summary>
        /// Shared by every GameObject property. It returns a cached prefab while that prefab is
        /// still alive. Otherwise it loads assetName from bundle and caches only non-null results.
        /// It returns null when the bundle is null, the asset is absent, or LoadAsset throws; load
        /// failures are logged instead of being passed to the caller.
        /// </summary>
        private static GameObject SafeLoadAsset(AssetBundle bundle, string bundleName, string assetName)
        {
            // Triggers the one-time load. The caller has already read the bundle field into the
            // parameter, though. On the very first call this line can fill the field without
            // changing the null this invocation received, so the first read returns null.
            LoadBundles();
            // The key joins bundle name and asset name. For example, BUNDLE_BELTAVIK with
            // "C_SKADI" gives "beltavik:C_SKADI", so equal asset names in different bundles stay
            // apart.
            string cacheKey = bundleName + ":" + assetName;
            if (_assetCache.TryGetValue(cacheKey, out var cached))
            {
                // Unity's overloaded == treats a destroyed object as null. A cached prefab that
                // has since been destroyed fails this test and falls through to a fresh load.
                if (cached != null) return cached;
                // Drops the stale entry. If the reload below finds nothing, the key is then absent
                // instead of pointing at a destroyed object.
                _assetCache.Remove(cacheKey);
            }
            // No bundle means nothing to load, and nothing is cached for this key. A read made
            // before PreloadBundles returns null here, and the next read, which receives the
            // now-filled field, loads the asset normally.
            if (bundle == null) return null;
            try
            {
                // LoadAsset<GameObject> looks the name up for that type only. An asset stored
                // under this name as a different type yields null here.
                var asset = bundle.LoadAsset<GameObject>(assetName);
                // A missing asset is logged but not cached. Every later read of the same property
                // retries the lookup and logs the warning again.
                if (asset == null)
                    DalbeVel.LogWarning($"[GARRALOR][Assets] Asset '{assetName}' not found in '{bundleName}'");
                else
                    _assetCache[cacheKey] = asset;
                // Returns the loaded prefab, which is now in the cache, or null when the lookup
                // found nothing.
                return asset;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace. Nothing is cached, so
                // the next read tries the load again.
                DalbeVel.LogError($"[GARRALOR][Assets] Exception loading '{assetName}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Same cache-then-load flow as SafeLoadAsset, but for Sprite assets and with its own
        /// dictionary. GunAsset and RedSquare are its only callers in this class.
        /// </summary>
        private static Sprite SafeLoadSprite(AssetBundle bundle, string bundleName, string assetName)
        {
            // As in SafeLoadAsset, the bundle argument was read before this call. A first read
            // made before PreloadBundles returns null even when this call loads the bundle.
            LoadBundles();
            string cacheKey = bundleName + ":" + assetName;
            if (_spriteCache.TryGetValue(cacheKey, out var cached))
            {
                // A sprite destroyed after caching compares equal to null through Unity's
                // operator. It is removed and reloaded instead of being handed back.
                if (cached != null) return cached;
                _spriteCache.Remove(cacheKey);
            }
            if (bundle == null) return null;
            try
            {
                // The sprite is looked up by name and type Sprite. A name that exists in the
                // bundle only as another type returns null and triggers the warning below.
                var asset = bundle.LoadAsset<Sprite>(assetName);
                if (asset == null)
                    DalbeVel.LogWarning($"[GARRALOR][Assets] Sprite '{assetName}' not found in '{bundleName}'");
                else
                    _spriteCache[cacheKey] = asset;
                // Only non-null sprites reach the cache. A missing sprite is looked up and warned
                // about again on every read.
                return asset;
            }
            catch (Exception e)
            {
                DalbeVel.LogError($"[GARRALOR][Assets] Exception loading sprite '{assetName}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Audio variant of the same flow, with its own cache. The scorpion clip and the five
        /// DemRes clips are its only callers here.
        /// </summary>
        private static AudioClip SafeLoadAudioClip(AssetBundle bundle, string bundleName, string assetName)
        {
            // Runs the one-time bundle load if nothing has triggered it yet. The clip's bundle
            // field was already passed in before this call, so the same first-read caveat applies.
            LoadBundles();
            string cacheKey = bundleName + ":" + assetName;
            if (_audioCache.TryGetValue(cacheKey, out var cached))
            {
                // A destroyed AudioClip fails this check and is reloaded from the bundle instead
                // of being returned.
                if (cached != null) return cached;
                _audioCache.Remove(cacheKey);
            }
            if (bundle == null) return null;
            try
            {
                // The clip name is passed as given, and the lookup is for type AudioClip only.
                var asset = bundle.LoadAsset<AudioClip>(assetName);
                if (asset == null)
                    DalbeVel.LogWarning($"[GARRALOR][Assets] AudioClip '{assetName}' not found in '{bundleName}'");
                else
                    _audioCache[cacheKey] = asset;
                // Each read after a successful load returns the same cached clip reference.
                return asset;
            }
            catch (Exception e)
            {
                // The exception is logged and the method returns null, so a component playing the
                // clip receives null instead of an exception.
                DalbeVel.LogError($"[GARRALOR][Assets] Exception loading AudioClip '{assetName}': {e.Message}");
                return null;
            }
        }

        // --- isbundle cards ---
        public static GameObject StepBackArt      { get => SafeLoadAsset(_bundle,  BUNDLE_IS,  "C_StepBack");      }
        /// <summary>
        /// Each property is a getter with no backing field. It calls SafeLoadAsset on every read,
        /// which serves the cached prefab after the first successful load without touching the
        /// bundle again.
        /// </summary>
        public static GameObject BlackPillArt     { get => SafeLoadAsset(_bundle,  BUNDLE_IS,  "C_BlackPill");     }
        public static GameObject GymBossArt       { get => SafeLoadAsset(_bundle,  BUNDLE_IS,  "C_GymBoss");       }

        // --- isbundlev2 cards ---
        public static GameObject TakeAimArt          { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_TakeAim");         }
        /// <summary>
        /// This group reads _bundle2. If isbundlev2 failed to load while isbundle succeeded, only
        /// this group returns null.
        /// </summary>
        public static GameObject AllCardArt          { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_AllCard");         }
        public static GameObject NothingArt          { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_Nothing");         }
        public static GameObject SomethingArt        { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_Something");       }
        public static GameObject ItBecomesAllArt     { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_ItBecomesAll");    }
        public static GameObject FragileStrengthArt  { get => SafeLoadAsset(_bundle2, BUNDLE_IS_V2, "C_FragileStrength"); }

        // --- dron-asset-2 bundle cards ---
        public static GameObject KamikazeArt        { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Kamikaze");        }
        /// <summary>
        /// Asset names are passed verbatim to LoadAsset, so each string must match the name stored
        /// in dron-asset-2 character for character. Otherwise the read logs a not-found warning and
        /// returns null.
        /// </summary>
        public static GameObject SpeedDemonArt      { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "С_Speed_Demon");     }
        public static GameObject QuickReloadArt     { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_QuickReload");     }
        public static GameObject MinigunArt         { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Minigun");         }
        public static GameObject PhoenixArt         { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Phoenix");         }
        public static GameObject TankArt            { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Tank");            }
        public static GameObject SprayArt           { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Spray");           }
        public static GameObject FriendlyBounceArt  { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_FriendlyBounce");  }
        /// <summary>
        /// The dron-asset-2 properties depend only on _bundleDron. A failure in any other bundle
        /// leaves them working.
        /// </summary>
        public static GameObject JumperArt          { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Jumper");          }
        public static GameObject HealMeArt          { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_HealMe");          }
        public static GameObject ThornShieldArt     { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_ThornShield");     }
        public static GameObject SmallButToughArt   { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_SmallButTough");   }
        public static GameObject BulletTeleporterArt { get => SafeLoadAsset(_bundleDron,     BUNDLE_DRON,   "C_BulletTeleporter");}
        public static GameObject ComeToMeArt        { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_ComeToMe");        }
        public static GameObject AntiradarArt       { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Antiradar");       }
        public static GameObject RandomTeleportArt  { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "С_RandomTeleport");  }
        public static GameObject DestroyerArt       { get => SafeLoadAsset(_bundleDron,      BUNDLE_DRON,   "C_Destroyer");       }

        // --- Gun visual assets from dron-asset-2 ---
        public static Sprite     GunAsset           { get => SafeLoadSprite(_bundleDron, BUNDLE_DRON, "Minigun-Gun");   }
        public static Sprite     RedSquare          { get => SafeLoadSprite(_bundleDron, BUNDLE_DRON, "RedSquare");     }
        /// <summary>
        /// A bullet prefab rather than card art, served through the same GameObject path and cache
        /// as the cards.
        /// </summary>
        public static GameObject MyBulletPrefab     { get => SafeLoadAsset(_bundleDron,  BUNDLE_DRON, "MyBullet");       }

        // --- myasset bundle: cards ---
        public static GameObject CHESS_KNIGHT_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CHESS_KNIGHT");           }
        /// <summary>
        /// All properties in this group read _bundleGARRALOR, so the single load of the myasset
        /// bundle decides whether any of them returns an asset.
        /// </summary>
        public static GameObject Narcissism_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_narcissism");             }
        public static GameObject CHESS_PAWN_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CHESS_PAWN");             }
        public static GameObject CHESS_ROOK_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CHESS_ROOK");             }
        public static GameObject CHESS_BISHOP_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CHESS_BISHOP");           }
        public static GameObject unstable_gun_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_unstable_gun");           }
        public static GameObject NecroCardArt               { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_necro_card");             }
        public static GameObject Necro2CardArt              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_necro2_card");            }
        public static GameObject Necro3CardArt              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_necro3_card");            }
        public static GameObject CHESS_QUEEN_Art            { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CHESS_QUEEN");            }
        public static GameObject VampireCastleArt           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_VAMPIRE_CASTLE");         }
        public static GameObject OneShotMan_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_ONESHOT_MAN");            }
        public static GameObject DrillHands_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_DRILL_HANDS");            }
        public static GameObject BounceConverter_Art        { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BOUNCE_CONVERTER");       }
        /// <summary>
        /// Reading one property loads and caches only that asset. Other assets in the bundle stay
        /// unloaded until their own properties are read.
        /// </summary>
        public static GameObject PhenomenalBalance_Art      { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_PHENOMENAL_BALANCE");     }
        public static GameObject BalanceBlock_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_BLOCK");          }
        public static GameObject BalanceTank_Art            { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_TANK");           }
        public static GameObject BalanceHitman_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_HITMAN");         }
        public static GameObject BalanceBullets_Art         { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_BULLETS");        }
        public static GameObject BalanceMayhem_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_MAYHEM");         }
        public static GameObject BalanceSpeed_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_SPEED");          }
        public static GameObject BalanceReload_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BALANCE_RELOAD");         }
        public static GameObject Fadeout_Art                { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_FADEOUT");                }
        public static GameObject Dominion_Art               { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_DOMINION");               }
        public static GameObject AuraBloodRot_Art           { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_BLOOD_ROT");        }
        public static GameObject AuraBrokenBurst_Art        { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_BROKEN_BURST");     }
        public static GameObject AuraColdWater_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_COLD_WATER");       }
        public static GameObject AuraDeathSentence_Art      { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_DEATH_SENTENCE");   }
        public static GameObject AuraHeavyHands_Art         { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_HEAVY_HANDS");      }
        public static GameObject AuraOverheated_Art         { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_OVERHEATED");       }
        public static GameObject AuraSlowSleep_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_SLOW_SLEEP");       }
        public static GameObject AuraSoftRicochet_Art       { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_SOFT_RICOCHET");    }
        public static GameObject AuraWeakening_Art          { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AURA_WEAKENING");        }
        public static GameObject ThunderCore_Art            { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_THUNDER_CORE");          }
        /// <summary>
        /// A new card here needs only another getter with a new asset-name string. Loading, caching
        /// and logging all come from SafeLoadAsset.
        /// </summary>
        public static GameObject EarthSpears_Art             { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_EARTHSPEARS");           }
        public static GameObject Dancer_Art                 { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_DANCER");                }
        public static GameObject Momentum_Art               { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_MOMENTUM");              }
        public static GameObject Aegis_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_AEGIS");              }
        public static GameObject Immunize_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_IMMUNIZE");              }
        public static GameObject Rooted_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_ROOTED");              }
        public static GameObject SonicRiot_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_SONIC_RIOT");              }
        public static GameObject ControlledFire_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_CONTROLLED_FIRE");              }
        public static GameObject Unstoppable_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_UNSTOPPABLE");              }
        public static GameObject SafetyDetonator_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_SAFETY_DETONATOR");              }
        public static GameObject AntiRadar_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_ANTI_RADAR");              }
        /// <summary>
        /// The last myasset card property. Audio from the same bundle is declared at the end of the
        /// class and uses the audio cache instead.
        /// </summary>
        public static GameObject Berserker_Art              { get => SafeLoadAsset(_bundleGARRALOR, BUNDLE_GARRALOR, "C_BERSERKER");              }

        // --- beltavik bundle cards ---
        public static GameObject ExecutionerArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_EXECUTIONER");          }
        /// <summary>
        /// The beltavik group reads _bundleBELTAVIK, which LoadBundles fills either from an already
        /// loaded bundle named beltavik or from the embedded resource.
        /// </summary>
        public static GameObject AmmoDropArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_AMMO_DROP");            }
        public static GameObject DuplicateArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_DUPLICATE");           }
        public static GameObject LifeBetArt              { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_LIFE_BET");            }
        public static GameObject SoulPiercerArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SOUL_PIERCER");        }
        public static GameObject SkadiArt                { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SKADI");               }
        public static GameObject DefyDeathArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_DEFY_DEATH");          }
        public static GameObject TrafficLightArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_TRAFFIC_LIGHT");       }
        public static GameObject BlazingTrailArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BLAZING_TRAIL");       }
        public static GameObject ScorchArt               { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SCORCH");              }
        public static GameObject PlanetArt               { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_PLANET");              }
        public static GameObject SidePortalArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SIDE_PORTAL");         }
        public static GameObject SunStrikeArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SUN_STRIKE");          }
        public static GameObject LastChanceArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_LAST_CHANCE");         }
        public static GameObject BacktrackArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BACKTRACK");           }
        public static GameObject AuraSuppressionArt      { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_AURA_SUPPRESSION");    }
        /// <summary>
        /// A missing asset name here produces a warning that names both the asset and "beltavik",
        /// which helps tell a wrong string from a bundle that failed to load (that case returns
        /// null without a per-asset warning).
        /// </summary>
        public static GameObject ImmunityBorderlineArt   { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_IMMUNITY_BORDERLINE");  }
        public static GameObject ExtendedGuardArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_EXTENDED_GUARD");      }
        public static GameObject HexReboundArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_HEX_REBOUND");         }
        public static GameObject VengefulSparkArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_VENGEFUL_SPARK");      }
        public static GameObject BounceSplitArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BOUNCE_SPLIT");        }
        public static GameObject ScorpionArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SCORPION");           }
        public static GameObject BombermanArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BOMBERMAN");         }
        public static GameObject VeilbornArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_VEILBORN");            }
        public static GameObject PhoenixSurgeArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_PHOENIX_SURGE");       }
        public static GameObject SwapStrikeArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SWAP_STRIKE");         }
        public static GameObject SurpriseGiftArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_SURPRISE_GIFT");       }
        public static GameObject ReaperArt               { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_REAPER");          }
        public static GameObject OrionStarsArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ORION_STARS");        }
        public static GameObject KineticArmorArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_KINETIC_ARMOR");       }
        public static GameObject FalloffForceArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_FALLOFF_FORCE");       }
        public static GameObject FinisherArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_FINISHER");            }
        public static GameObject LootRunnerArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_LOOT_RUNNER");         }
        public static GameObject HydraBreathArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_HYDRA_BREATH");        }
        public static GameObject RollbackArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ROLLBACK");           }
        public static GameObject ArcFieldArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ARC_FIELD");           }
        public static GameObject RicochetPowerArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_RICOCHET_POWER");     }
        public static GameObject GravitySurgeArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_GRAVITY_SURGE");      }
        public static GameObject CalibrateArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE");          }
        public static GameObject CalibrateSpreadArt      { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_SPREAD");    }
        public static GameObject CalibrateSizeArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_SIZE");      }
        public static GameObject CalibrateBouncesArt     { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_BOUNCES");   }
        /// <summary>
        /// These calibrate properties differ only in asset name. Each one has its own cache key,
        /// such as "beltavik:C_CALIBRATE_MOVEMENT_SPEED".
        /// </summary>
        public static GameObject CalibrateMovementSpeedArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_MOVEMENT_SPEED"); }
        public static GameObject CalibrateDamageArt      { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_DAMAGE");    }
        public static GameObject CalibrateAmmoArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_AMMO");      }
        public static GameObject CalibrateBulletRangeArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_BULLET_RANGE"); }
        public static GameObject CalibrateBulletSpeedArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_BULLET_SPEED"); }
        public static GameObject CalibrateReloadSpeedArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_RELOAD_SPEED"); }
        public static GameObject CalibrateBlockCooldownArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_BLOCK_COOLDOWN"); }
        public static GameObject CalibrateBulletGravityArt { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_BULLET_GRAVITY"); }
        public static GameObject CalibrateJumpHeightArt    { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_JUMP_HEIGHT"); }
        public static GameObject CalibrateHealthArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_HEALTH"); }
        public static GameObject CalibrateAttackSpeedArt   { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_ATTACK_SPEED"); }
        public static GameObject CalibrateGravityArt       { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_CALIBRATE_GRAVITY"); }
        public static GameObject ElasticArt                { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC"); }
        public static GameObject ElasticChargeArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_CHARGE"); }
        /// <summary>
        /// Because missing assets are not cached, a property whose name is absent from the bundle
        /// logs its warning on every read, not only on the first.
        /// </summary>
        public static GameObject ElasticPainFuelArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_PAIN_FUEL"); }
        public static GameObject ElasticRecoupArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_RECOUP"); }
        public static GameObject ElasticReflexArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_REFLEX"); }
        public static GameObject ElasticParryArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_PARRY"); }
        public static GameObject ElasticCadenceArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_CADENCE"); }
        public static GameObject ElasticPressureArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_PRESSURE"); }
        public static GameObject ElasticFrenzyArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_FRENZY"); }
        public static GameObject ElasticAccelerateArt      { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_ACCELERATE"); }
        public static GameObject ElasticQuickenArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_QUICKEN"); }
        public static GameObject ElasticRapidArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_RAPID"); }
        public static GameObject ElasticDevourArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_DEVOUR"); }
        public static GameObject ElasticFuryArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_FURY"); }
        public static GameObject ElasticHasteArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_HASTE"); }
        public static GameObject ElasticSurgeArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_SURGE"); }
        public static GameObject ElasticZenArt             { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_ZEN"); }
        public static GameObject ElasticBloodrushArt       { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_BLOODRUSH"); }
        public static GameObject ElasticTempoArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_TEMPO"); }
        public static GameObject ElasticAegisArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_AEGIS"); }
        public static GameObject ElasticRushArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_ELASTIC_RUSH"); }
        /// <summary>
        /// Each getter returns a shared prefab reference from the cache. Code that changes the
        /// returned object changes what later reads of the same property return.
        /// </summary>
        public static GameObject BloodPactArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BLOOD_PACT");          }
        public static GameObject BloodPactOfferingArt    { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BLOOD_PACT_OFFERING");  }
        public static GameObject BPOverdrawArt           { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_OVERDRAW");          }
        public static GameObject BPExecuteArt            { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_EXECUTE");          }
        public static GameObject BPChainArt              { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_CHAIN");            }
        public static GameObject BPSealArt               { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_SEAL");             }
        public static GameObject BPBloodEdgeArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_EDGE");       }
        public static GameObject BPBloodTempoArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_TEMPO");      }
        public static GameObject BPBloodRushArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_RUSH");       }
        public static GameObject BPBloodSurgeArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_SURGE");      }
        public static GameObject BPBloodFlowArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_FLOW");       }
        public static GameObject BPBloodGuardArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_GUARD");      }
        public static GameObject BPBloodLeechArt         { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_LEECH");      }
        public static GameObject BPBloodMendArt          { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_MEND");       }
        public static GameObject BPBloodReflexArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_REFLEX");     }
        /// <summary>
        /// The last beltavik card property. The scorpion clip that follows uses the same bundle but
        /// goes through the audio cache.
        /// </summary>
        public static GameObject BPBloodHungerArt        { get => SafeLoadAsset(_bundleBELTAVIK, BUNDLE_BELTAVIK, "C_BP_BLOOD_HUNGER");   }

        // --- beltavik audio ---
        public static AudioClip ScorpionGetOverHereSound { get => SafeLoadAudioClip(_bundleBELTAVIK, BUNDLE_BELTAVIK, "scorpion_get_over_here"); }

        // --- myasset audio ---
        public static AudioClip DemRes1 { get => SafeLoadAudioClip(_bundleGARRALOR, BUNDLE_GARRALOR, "dem_res_1"); }
        /// <summary>
        /// Each DemRes property maps to its own cache key in the myasset bundle. The clips are
        /// loaded one by one on first read and are independent of one another.
        /// </summary>
        public static AudioClip DemRes2 { get => SafeLoadAudioClip(_bundleGARRALOR, BUNDLE_GARRALOR, "dem_rev_2"); }
        public static AudioClip DemRes3 { get => SafeLoadAudioClip(_bundleGARRALOR, BUNDLE_GARRALOR, "dem_res_3"); }
        public static AudioClip DemRes4 { get => SafeLoadAudioClip(_bundleGARRALOR, BUNDLE_GARRALOR, "dem_res_4"); }
        /// <summary>
        /// After the first successful read, this returns the cached clip. It reloads from the
        /// bundle only if the clip has been destroyed in the meantime.
        /// </summary>
        public static AudioClip DemRes5 { get => SafeLoadAudioClip(_bundleGARRALOR, BUNDLE_GARRALOR, "dem_res_pontiff"); }
    }
}
