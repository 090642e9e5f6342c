// Stand-in for GKAPI, the game's modding API: plug-in start-up, scene events and the difficulty, enemy
// and item registries, with the parts on the host's side that the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Gatekeeper.Char_Scripts.General.CharData;
using Gatekeeper.Enemy.Base;
using Gatekeeper.Enemy.Base.Data;
using Gatekeeper.General.Events.Characters;
using Gatekeeper.General.Events.Enemies;
using Gatekeeper.General.Predictor;
using Gatekeeper.Items;
using Gatekeeper.PoolScripts;
using Gatekeeper.Utility;
using Gatekeeper.Utility.SceneHelper;
using RNGNeeds;
using UnityEngine;

namespace GKAPI
{
    public enum LoadingState
    {
        PreInit,
        Init
    }

    public static class EventHandler
    {
        public static LoadingState State { get; internal set; } = LoadingState.PreInit;

        /// <summary>Raised by the game with the scene's name whenever it loads a scene.</summary>
        public static Action<string>? LoadScene;
    }

    public abstract class GkPlugin : BasePlugin
    {
        public abstract void AddContent();

        public override void Load() => PluginManager.Register(this);
    }

    public static class PluginManager
    {
        private static readonly List<GkPlugin> Plugins = new();

        internal static void Register(GkPlugin plugin) => Plugins.Add(plugin);

        /// <summary>Called by the host once BepInEx has loaded the plug-ins: each adds its content, then Init begins.</summary>
        public static void LoadPlugins()
        {
            foreach (var plugin in Plugins)
            {
                plugin.AddContent();
            }

            EventHandler.State = LoadingState.Init;
        }
    }
}

namespace GKAPI.Difficulties
{
    /// <summary>One probability that each of the game's random events has.</summary>
    public record GameEventsProbabilities(float EachEvent);

    public record GkDifficulty
    {
        public string DifficultyName { get; private init; } = "";
        public (string, float, float) DifficultyValues { get; private init; }
        public (int, int, int, GameEventsProbabilities?) GameEventsData { get; private init; }
        public (float, float, float, float, float, float, int) EliteSpawnData { get; private init; }
        public float InstabilityCapsuleSpeed { get; private init; }
        public (Color, Color) Colors { get; private init; }
        public float ExpLoopPow { get; private init; }
        public (float, float, float) ExpPoints { get; private init; }
        public (float, float, float, float, float, float) ArenaValues { get; private init; }

        public class Builder
        {
            private GkDifficulty _difficulty = new();

            public Builder WithName(string name) => Set(_difficulty with { DifficultyName = name });
            public Builder WithDifficultyValues(string text, float a, float b) => Set(_difficulty with { DifficultyValues = (text, a, b) });
            public Builder WithGameEventsData(int a, int b, int c, GameEventsProbabilities probabilities) => Set(_difficulty with { GameEventsData = (a, b, c, probabilities) });
            public Builder WithEliteSpawnData(float a, float b, float c, float d, float e, float f, int g) => Set(_difficulty with { EliteSpawnData = (a, b, c, d, e, f, g) });
            public Builder WithInstabilityCapsuleSpeed(float speed) => Set(_difficulty with { InstabilityCapsuleSpeed = speed });
            public Builder WithColors(Color first, Color second) => Set(_difficulty with { Colors = (first, second) });
            public Builder WithExpLoopPow(float pow) => Set(_difficulty with { ExpLoopPow = pow });
            public Builder WithExpPoints(float a, float b, float c) => Set(_difficulty with { ExpPoints = (a, b, c) });
            public Builder WithArenaValues(float a, float b, float c, float d, float e, float f) => Set(_difficulty with { ArenaValues = (a, b, c, d, e, f) });

            public GkDifficulty Build() => _difficulty;

            private Builder Set(GkDifficulty difficulty)
            {
                _difficulty = difficulty;
                return this;
            }
        }
    }

    public class DifficultiesAPI
    {
        public static DifficultiesAPI Instance { get; } = new();

        private readonly List<(GameDifficulty GameDifficulty, GkDifficulty Difficulty)> _added = new();

        public IReadOnlyList<(GameDifficulty GameDifficulty, GkDifficulty Difficulty)> Added => _added;

        /// <summary>Builds the difficulty and gives it the next free game difficulty after the game's own.</summary>
        public (GameDifficulty, GkDifficulty) AddDifficulty(GkDifficulty.Builder builder)
        {
            var added = ((GameDifficulty)((int)GameDifficulty.Insane + 1 + _added.Count), builder.Build());
            _added.Add(added);
            return added;
        }

        public GameEventsProbabilities CreateGameEventsProbabilities(float probability) => new(probability);
    }
}

namespace GKAPI.Enemies
{
    /// <summary>The enemies that spawn on these scenes of a difficulty at a location number in the range (-1: no upper bound).</summary>
    public record KnowingTemplate(
        GameDifficulty Difficulty,
        bool ForBossFight,
        List<SceneDesignation> Scenes,
        Vector2Int LocationNumberRange,
        ProbabilityList<EnemyCharacterInfo> Enemies,
        string Name);

    public class EnemiesAPI
    {
        public static EnemiesAPI Instance { get; } = new();

        private readonly List<KnowingTemplate> _templates = new();

        public IReadOnlyList<KnowingTemplate> Templates => _templates;

        public KnowingTemplate AddKnowingTemplate(GameDifficulty difficulty, bool forBossFight, List<SceneDesignation> scenes,
            Vector2Int locationNumberRange, ProbabilityList<EnemyCharacterInfo> enemies, string name)
        {
            var template = new KnowingTemplate(difficulty, forBossFight, scenes, locationNumberRange, enemies, name);
            _templates.Add(template);
            return template;
        }
    }

    public static class TemplateHelper
    {
        private static readonly ManualLogSource Log = new("GKAPI");

        public static readonly List<SceneDesignation> AuroraScenes = new() { SceneDesignation.Aurora1, SceneDesignation.Aurora2 };
        public static readonly List<SceneDesignation> CelestiumScenes = new() { SceneDesignation.Celestium1, SceneDesignation.Celestium2 };
        public static readonly List<SceneDesignation> PurgatoryScenes = new() { SceneDesignation.Purgatory1, SceneDesignation.Purgatory2 };
        public static readonly List<SceneDesignation> AriduneScenes = new() { SceneDesignation.Aridune1, SceneDesignation.Aridune2 };
        public static readonly List<SceneDesignation> PaliumScenes = new() { SceneDesignation.Palium1, SceneDesignation.Palium2 };

        public class ProbListBuilder
        {
            private readonly ProbabilityList<EnemyCharacterInfo> _list = new();

            public void AddItem(PoolItemID itemID, float probability) => _list.AddItem(new EnemyCharacterInfo(itemID), probability);

            public ProbabilityList<EnemyCharacterInfo> Build()
            {
                var sum = _list.Items.Sum(item => item.Probability);
                if (Math.Abs(sum - 1f) > 0.001f)
                {
                    Log.LogWarning($"Probabilities add up to {sum}, not 1");
                }

                return _list;
            }
        }
    }
}

namespace GKAPI.Items
{
    /// <summary>An item controller of a plug-in; the game calls these handlers, which do nothing here.</summary>
    public class CustomItemController : ItemController
    {
        public virtual void OwnerHandleSkillUsed(EventClientCharacterSkillUsed eventData) { }
        public virtual void OwnerHandleOnEnemyDied(EventClientEnemyDied eventData) { }
        public virtual void OwnerHandleFirstSkillHit(IEnemy enemy, EventOwnerCharacterHitSomething eventData) { }
        public virtual void OwnerSkillHit(IEnemy enemy, EventOwnerCharacterHitSomething eventData) { }
        public virtual void OwnerHandleDamageTaken(DamageType damageType, float damageTaken) { }
    }

    public record GkItem(string Name, ItemID GetItemID);

    public class ItemAPI
    {
        public static ItemAPI Instance { get; } = new();

        private readonly List<GkItem> _items = new();
        private readonly List<(ItemID ItemID, Type Controller)> _controllers = new();

        public IReadOnlyList<GkItem> Items => _items;

        /// <summary>Adds an item under the next free item id after the game's own.</summary>
        public GkItem AddItem(string name)
        {
            var item = new GkItem(name, (ItemID)((int)ItemID.None + 1 + _items.Count));
            _items.Add(item);
            return item;
        }

        public void AddItemController<T>(ItemID itemID) where T : CustomItemController => _controllers.Add((itemID, typeof(T)));

        /// <summary>The game's side: when it sets up a character, one controller of each registered item is made for it.</summary>
        public List<CustomItemController> CreateControllers(CharData charData)
        {
            return _controllers.Select(registered =>
            {
                var controller = (CustomItemController)Activator.CreateInstance(registered.Controller)!;
                controller.ItemID = registered.ItemID;
                controller.charData = charData;
                return controller;
            }).ToList();
        }
    }
}
