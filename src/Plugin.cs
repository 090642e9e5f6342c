/*
 * A BepInEx plugin built on GKAPI that registers four extra difficulties and eight custom items
 * during PreInit, and writes Russian text for three difficulty labels into the game's first I2
 * localization source. Load applies every Harmony patch in the assembly, then hooks scene loads so
 * each load rewrites the Russian terms around a call to RiftVarietyState.OnSceneLoad. Each
 * difficulty method stores its handles in RiftVarietyState's static fields and then calls
 * AddMixedEnemyTemplates. That method, for each of five scene tiers, blends the tier's own
 * weighted enemy list with the other four tiers' lists by a foreign share and registers one
 * template per loop range.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using GKAPI;
using HarmonyLib;
using Gatekeeper.Enemy.Base.Data;
using Gatekeeper.General.Predictor;
using Gatekeeper.PoolScripts;
using Gatekeeper.Utility.SceneHelper;
using GKAPI.Difficulties;
using GKAPI.Enemies;
using GKAPI.Items;
using RNGNeeds;
using UnityEngine;

namespace RiftVariety
{
    /// <summary>
    /// Declares a dependency on the GKAPI plugin by its GUID, so BepInEx loads that plugin before
    /// this one.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.robocraft999.gkapi")]
    public class Plugin : GkPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Load.
        /// </summary>
        public const string PluginGuid = "com.ralbenix.riftvariety";
        public const string PluginName = "RiftVariety";
        private const string PluginVersion = "1.5.11";

        /// <summary>
        /// Null until Load runs, which is why ApplyRussianLocalization writes to it through
        /// null-conditional calls.
        /// </summary>
        internal static ManualLogSource? Log;

        /// <summary>
        /// Set after the first pass that changes any term and never reset; it only keeps the info
        /// log below from repeating on every scene load.
        /// </summary>
        private static bool _localizationApplied;

        public override void Load()
        {
            base.Load();
            Log = base.Log;
            Log.LogInfo($"Plugin {PluginName} is loaded!");

            // Patches every Harmony-annotated class in this assembly under the plugin GUID.
            HarmonyLib.Harmony.CreateAndPatchAll(typeof(Plugin).Assembly, PluginGuid);

            EventHandler.LoadScene += (sceneName) =>
            {
                Log.LogInfo($"GKAPI scene callback: {sceneName}");

                // Russian text is written both before and after OnSceneLoad, so it is in place
                // during that call and again after it. Repeating the write is harmless because it
                // overwrites the same three entries with the same text.
                ApplyRussianLocalization();
                RiftVarietyState.OnSceneLoad(sceneName);
                ApplyRussianLocalization();
            };
        }

        /// <summary>
        /// Keys are I2 term names and values are rich text. The percentages match the labels passed
        /// to WithDifficultyValues for Chaos, Riftstorm and PackHunt, while Singularity has no
        /// entry here.
        /// </summary>
        private static readonly Dictionary<string, string> RussianTerms = new Dictionary<string, string>
        {
            ["MENU.UI.DIFFICULTY.CHAOS"] = "Хаос: <b>330%</b>",
            ["MENU.UI.DIFFICULTY.RIFTSTORM"] = "Буря Разлома: <b>430%</b>",
            ["MENU.UI.DIFFICULTY.PACKHUNT"] = "Стая: <b>987%</b>"
        };

        internal static void ApplyRussianLocalization()
        {
            try
            {
                // Returns quietly when no sources are loaded yet; the scene callback calls again
                // on the next load.
                if (I2.Loc.LocalizationManager.Sources == null || I2.Loc.LocalizationManager.Sources.Count <= 0)
                {
                    return;
                }

                // Only the first source is edited; terms in any other source are left alone.
                var source = I2.Loc.LocalizationManager.Sources[0];
                if (source == null)
                {
                    return;
                }

                // The Russian column is found by matching either the English or the native
                // language name. The resulting index is used as a position in each term's
                // Languages array.
                var russianIndex = -1;
                for (int i = 0; i < source.mLanguages.Count; i++)
                {
                    var languageName = source.mLanguages[i].Name;
                    if (languageName == "Russian" || languageName == "Русский")
                    {
                        russianIndex = i;
                        break;
                    }
                }

                if (russianIndex < 0)
                {
                    Log?.LogWarning("Russian language not found in game localization sources");
                    return;
                }

                // Missing terms are created first so the scan below finds and fills them on this
                // same pass.
                foreach (var term in RussianTerms.Keys)
                {
                    if (source.GetTermData(term, false) == null)
                    {
                        source.AddTerm(term);
                    }
                }

                var applied = 0;
                // Linear scan over every term in the source. A match overwrites only the Russian
                // slot, and terms whose Languages array is too short to reach that index are
                // skipped.
                for (int i = 0; i < source.mTerms.Count; i++)
                {
                    var termData = source.mTerms[i];
                    if (termData == null)
                    {
                        continue;
                    }

                    if (RussianTerms.TryGetValue(termData.Term, out var text) &&
                        russianIndex < termData.Languages.Length)
                    {
                        termData.Languages[russianIndex] = text;
                        applied++;
                    }
                }

                if (applied > 0 && !_localizationApplied)
                {
                    Log?.LogInfo($"Applied Russian localization to {applied} terms (language index {russianIndex})");
                }

                if (applied > 0)
                {
                    _localizationApplied = true;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is reduced to a warning, so the scene callback still goes on to
                // RiftVarietyState.OnSceneLoad.
                Log?.LogWarning($"Failed to apply Russian localization: {ex.Message}");
            }
        }

        public override void AddContent()
        {
            // Content is rejected outside PreInit; the method logs an error and adds nothing.
            if (EventHandler.State != LoadingState.PreInit)
            {
                Log.LogError("Content has to be added during PreInit!");
                return;
            }

            Log.LogInfo($"Adding content of {PluginName}");
            AddChaosDifficulty();
            AddRiftstormDifficulty();
            AddSingularityDifficulty();
            AddPackHuntDifficulty();

            // Each call creates an item by display name and binds the given controller type to
            // that item's id.
            AddItem<VoidTriadItemController>("Void Triad");
            AddItem<MonocleItemController>("Monocle");
            AddItem<GreavesItemController>("Greaves");
            AddItem<AegisItemController>("Aegis");
            AddItem<FangItemController>("Fang");
            AddItem<RiftCoreItemController>("Rift Core");
            AddItem<StormTriadItemController>("Storm Triad");
            AddItem<TideTriadItemController>("Tide Triad");
        }

        private static void AddItem<TController>(string name) where TController : CustomItemController
        {
            // The controller is attached through the id returned by AddItem, so it must run after
            // the item exists.
            var item = ItemAPI.Instance.AddItem(name);
            ItemAPI.Instance.AddItemController<TController>(item.GetItemID);
        }

        private void AddChaosDifficulty()
        {
            var diffAPI = DifficultiesAPI.Instance;
            var enemiesAPI = EnemiesAPI.Instance;

            // AddDifficulty returns the game-side difficulty value, which keys the enemy templates
            // below, plus the GkDifficulty object.
            var (gameDifficulty, difficulty) = diffAPI.AddDifficulty(
                new GkDifficulty.Builder()
                    .WithName("Chaos")
                    .WithDifficultyValues("330%", 3.3f, 1.3f)
                    .WithGameEventsData(0, 2, 1, diffAPI.CreateGameEventsProbabilities(0.0f))
                    .WithEliteSpawnData(1.1f, 0.3f, 0.6f, 0.12f, 8f, 4f, 0)
                    .WithInstabilityCapsuleSpeed(4.5f)
                    .WithColors(new Color(0.35f, 0.08f, 0.55f), new Color(0.85f, 0.15f, 0.65f))
                    .WithExpLoopPow(1.5f)
                    .WithExpPoints(30f, 180f, 50f)
                    .WithArenaValues(1.5f, 12f, 1.6f, 0.8f, -25f, 140f));

            // Both handles are kept in RiftVarietyState for later use by that class.
            RiftVarietyState.ChaosDifficulty = difficulty;
            RiftVarietyState.ChaosGameDifficulty = gameDifficulty;
            Log.LogInfo($"Added difficulty {difficulty.DifficultyName} with game difficulty {gameDifficulty}");

            // A foreign share of 0.15 keeps 85% of each tier's spawn probability on its own
            // enemies.
            AddMixedEnemyTemplates(enemiesAPI, gameDifficulty, 0.15f, "330");
        }

        private void AddRiftstormDifficulty()
        {
            var diffAPI = DifficultiesAPI.Instance;
            var enemiesAPI = EnemiesAPI.Instance;

            var (gameDifficulty, difficulty) = diffAPI.AddDifficulty(
                new GkDifficulty.Builder()
                    .WithName("Riftstorm")
                    .WithDifficultyValues("430%", 4.3f, 1.45f)
                    .WithGameEventsData(0, 0, 1, diffAPI.CreateGameEventsProbabilities(0.0f))
                    .WithEliteSpawnData(1.5f, 0.4f, 0.8f, 0.15f, 10f, 5f, 0)
                    .WithInstabilityCapsuleSpeed(6f)
                    .WithColors(new Color(0.9f, 0.45f, 0.05f), new Color(0.85f, 0.15f, 0.15f))
                    .WithExpLoopPow(1.4f)
                    .WithExpPoints(35f, 200f, 60f)
                    .WithArenaValues(1.7f, 14f, 1.7f, 0.85f, -30f, 160f));

            RiftVarietyState.RiftstormDifficulty = difficulty;
            RiftVarietyState.RiftstormGameDifficulty = gameDifficulty;
            Log.LogInfo($"Added difficulty {difficulty.DifficultyName} with game difficulty {gameDifficulty}");

            // A foreign share of 0.4 leaves 60% of the probability on each tier's own enemies.
            AddMixedEnemyTemplates(enemiesAPI, gameDifficulty, 0.4f, "430");
        }

        private void AddSingularityDifficulty()
        {
            var diffAPI = DifficultiesAPI.Instance;
            var enemiesAPI = EnemiesAPI.Instance;

            // Unlike the other three difficulties, this one passes 1.0f to
            // CreateGameEventsProbabilities.
            var (gameDifficulty, difficulty) = diffAPI.AddDifficulty(
                new GkDifficulty.Builder()
                    .WithName("Singularity")
                    .WithDifficultyValues("666%", 6.66f, 1.8f)
                    .WithGameEventsData(0, 0, 1, diffAPI.CreateGameEventsProbabilities(1.0f))
                    .WithEliteSpawnData(1.8f, 0.5f, 1f, 0.2f, 14f, 7f, 0)
                    .WithInstabilityCapsuleSpeed(8f)
                    .WithColors(new Color(0.08f, 0.48f, 0.95f), new Color(0.25f, 0.82f, 1.0f))
                    .WithExpLoopPow(1.35f)
                    .WithExpPoints(40f, 240f, 75f)
                    .WithArenaValues(1.9f, 16f, 1.8f, 0.9f, -35f, 180f));

            RiftVarietyState.SingularityDifficulty = difficulty;
            RiftVarietyState.SingularityGameDifficulty = gameDifficulty;
            Log.LogInfo($"Added difficulty {difficulty.DifficultyName} with game difficulty {gameDifficulty}");

            // A foreign share of 1.0 makes the native factor 0, so each tier's own enemies get
            // probability 0 and spawns come only from the other four tiers.
            AddMixedEnemyTemplates(enemiesAPI, gameDifficulty, 1.0f, "666");
        }

        private void AddPackHuntDifficulty()
        {
            var diffAPI = DifficultiesAPI.Instance;
            var enemiesAPI = EnemiesAPI.Instance;

            var (gameDifficulty, difficulty) = diffAPI.AddDifficulty(
                new GkDifficulty.Builder()
                    .WithName("PackHunt")
                    .WithDifficultyValues("987%", 9.87f, 1.35f)
                    .WithGameEventsData(0, 0, 1, diffAPI.CreateGameEventsProbabilities(0.0f))
                    .WithEliteSpawnData(2.2f, 0.65f, 1f, 0.25f, 18f, 8f, 0)
                    .WithInstabilityCapsuleSpeed(9f)
                    .WithColors(new Color(0.24f, 0.02f, 0.12f), new Color(1.0f, 0.12f, 0.28f))
                    .WithExpLoopPow(1.3f)
                    .WithExpPoints(45f, 260f, 80f)
                    .WithArenaValues(2.1f, 18f, 2.0f, 1.0f, -40f, 200f));

            RiftVarietyState.PackHuntDifficulty = difficulty;
            RiftVarietyState.PackHuntGameDifficulty = gameDifficulty;
            Log.LogInfo($"Added difficulty {difficulty.DifficultyName} with game difficulty {gameDifficulty}");

            // Same full foreign share as Singularity: native enemies get probability 0.
            AddMixedEnemyTemplates(enemiesAPI, gameDifficulty, 1.0f, "987");
        }

        /// <summary>
        /// Builds a normalised probability list per tier: native enemies share (1 − foreignShare),
        /// and each other tier shares foreignShare / 4. For Chaos on EST_1XX the native total
        /// weight is 11, so STALKER_301010 gets 0.85·1/11 ≈ 0.077. EST_2XX totals 9, so
        /// RUSHER_302020 gets 0.15·1/4/9 ≈ 0.0042. The four foreign slices add up to 0.15, so the
        /// list sums to 1.
        /// </summary>
        private void AddMixedEnemyTemplates(EnemiesAPI enemiesAPI, GameDifficulty gameDifficulty, float foreignShare, string difficultySuffix)
        {
            // Each entry holds a template key prefix, the scene set it applies to, and enemy ids
            // with weights. Weights are relative only within their own tier.
            var sceneTiers = new[]
            {
                ("EST_1XX", TemplateHelper.AuroraScenes, new[]
                {
                    (PoolItemID.ENEMY_STALKER_301010, 1f),
                    (PoolItemID.ENEMY_STALKER_301020, 1f),
                    (PoolItemID.ENEMY_ELITE_STALKER_301030, 2f),
                    (PoolItemID.ENEMY_LEADER_301050, 3f),
                    (PoolItemID.ENEMY_ELITE_LEADER_301060, 2f),
                    (PoolItemID.ENEMY_RANGED_301070, 1f),
                    (PoolItemID.ENEMY_TELEPORTER_301040, 1f)
                }),
                ("EST_2XX", TemplateHelper.CelestiumScenes, new[]
                {
                    (PoolItemID.ENEMY_RUSHER_302020, 1f),
                    (PoolItemID.ENEMY_ELITE_RUSHER_302030, 1f),
                    (PoolItemID.ENEMY_RANGED_302010, 1f),
                    (PoolItemID.ENEMY_ELITE_RANGED_302060, 2f),
                    (PoolItemID.ENEMY_TRIPLE_RANGED_302050, 2f),
                    (PoolItemID.ENEMY_ELITE_LEADER_302070, 1f),
                    (PoolItemID.ENEMY_DEVOURER_302040, 1f)
                }),
                ("EST_3XX", TemplateHelper.PurgatoryScenes, new[]
                {
                    (PoolItemID.ENEMY_RUSHER_303050, 1f),
                    (PoolItemID.ENEMY_ELITE_RANGED_303030, 1f),
                    (PoolItemID.ENEMY_RANGED_303020, 1f),
                    (PoolItemID.ENEMY_ELITE_LEADER_303070, 1f),
                    (PoolItemID.ENEMY_STALKER_303040, 2f),
                    (PoolItemID.ENEMY_LEADER_303060, 2f),
                    (PoolItemID.ENEMY_TRIPLE_RANGED_303080, 1f)
                }),
                ("EST_4XX", TemplateHelper.AriduneScenes, new[]
                {
                    (PoolItemID.ENEMY_RUSHER_304010, 1f),
                    (PoolItemID.ENEMY_SPRAYER_304070, 1f),
                    (PoolItemID.ENEMY_ELITE_RUSHER_304040, 1f),
                    (PoolItemID.ENEMY_STALKER_304060, 2f),
                    (PoolItemID.ENEMY_ANNIHILATOR_304080, 1f),
                    (PoolItemID.ENEMY_ELITE_LEADER_304050, 2f),
                    (PoolItemID.ENEMY_TRIPLE_RANGED_304030, 1f)
                }),
                ("EST_5XX", TemplateHelper.PaliumScenes, new[]
                {
                    (PoolItemID.ENEMY_RUSHER_305010, 1f),
                    (PoolItemID.ENEMY_ELITE_STALKER_305050, 1f),
                    (PoolItemID.ENEMY_ELITE_RANGED_305040, 1f),
                    (PoolItemID.ENEMY_SPRAYER_305070, 1f),
                    (PoolItemID.ENEMY_ELITE_DEVOURER_305030, 1f),
                    (PoolItemID.ENEMY_DEVOURER_305020, 1f),
                    (PoolItemID.ENEMY_LEADER_305080, 1f),
                    (PoolItemID.ENEMY_TELEPORTER_305090, 1f)
                })
            };

            (int minCats, int maxCats)[] catRanges =
            {
                (1, 5),
                (6, 11),
                (12, -1)
            };

            // catRanges holds three loop ranges passed unchanged as Vector2Int min and max,
            // including the -1 on the last one. Each tier registers one template per range.
            for (int tierIndex = 0; tierIndex < sceneTiers.Length; tierIndex++)
            {
                var (key, scenes, enemies) = sceneTiers[tierIndex];
                var builder = new TemplateHelper.ProbListBuilder();
                // Dividing by the tier's total weight turns the weights into shares of 1; with a
                // total of 11, a weight of 3 becomes 3/11.
                var totalWeight = enemies.Sum(enemy => enemy.Item2);
                foreach (var (itemID, weight) in enemies)
                {
                    // Native entries are scaled by (1 − foreignShare), so they get nothing when
                    // the share is 1.
                    builder.AddItem(itemID, (1f - foreignShare) * weight / totalWeight);
                }

                // Every other tier contributes its full enemy list, and this tier's own index is
                // skipped.
                for (int foreignTierIndex = 0; foreignTierIndex < sceneTiers.Length; foreignTierIndex++)
                {
                    if (foreignTierIndex == tierIndex)
                    {
                        continue;
                    }

                    var (_, _, foreignEnemies) = sceneTiers[foreignTierIndex];
                    var foreignTotalWeight = foreignEnemies.Sum(enemy => enemy.Item2);
                    foreach (var (itemID, weight) in foreignEnemies)
                    {
                        // Dividing by sceneTiers.Length − 1 (that is, 4) gives each foreign tier
                        // an equal slice whatever its size. The tier's own total weight then
                        // spreads that slice among its enemies.
                        builder.AddItem(itemID, foreignShare * weight / (sceneTiers.Length - 1) / foreignTotalWeight);
                    }
                }

                // One probability list is built per tier and shared by all three loop-range
                // templates.
                var prob = builder.Build();
                for (int rangeIndex = 0; rangeIndex < catRanges.Length; rangeIndex++)
                {
                    var (minCats, maxCats) = catRanges[rangeIndex];
                    // Template names combine the tier key, the 1-based range index and the
                    // difficulty suffix, for example "EST_1XX 1Loop_330".
                    enemiesAPI.AddKnowingTemplate(
                        gameDifficulty,
                        true,
                        scenes,
                        new Vector2Int(minCats, maxCats),
                        prob,
                        $"{key} {rangeIndex + 1}Loop_{difficultySuffix}");
                }
            }
        }
    }
}
