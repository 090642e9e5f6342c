// Stand-in for the game itself: the types of its code that the plug-in uses, in the game's namespaces.
// The host (the game, here a test or the example) sets the run's difficulty and sends the events.
using Gatekeeper.CameraScripts.HUD.SkillPanelStuff;
using Gatekeeper.Char_Scripts.General.CharData;
using UnityEngine;

namespace Gatekeeper.General.Predictor
{
    public enum GameDifficulty
    {
        Easy,
        Medium,
        Hard,
        Insane
    }

    public static class GlobalPredictor
    {
        /// <summary>The current run's difficulty.</summary>
        public static GameDifficulty Difficulty { get; set; }
    }
}

namespace Gatekeeper.PoolScripts
{
    public enum PoolItemID
    {
        ENEMY_STALKER_301010,
        ENEMY_STALKER_301020,
        ENEMY_ELITE_STALKER_301030,
        ENEMY_TELEPORTER_301040,
        ENEMY_LEADER_301050,
        ENEMY_ELITE_LEADER_301060,
        ENEMY_RANGED_301070,
        ENEMY_RANGED_302010,
        ENEMY_RUSHER_302020,
        ENEMY_ELITE_RUSHER_302030,
        ENEMY_DEVOURER_302040,
        ENEMY_TRIPLE_RANGED_302050,
        ENEMY_ELITE_RANGED_302060,
        ENEMY_ELITE_LEADER_302070,
        ENEMY_RANGED_303020,
        ENEMY_ELITE_RANGED_303030,
        ENEMY_STALKER_303040,
        ENEMY_RUSHER_303050,
        ENEMY_LEADER_303060,
        ENEMY_ELITE_LEADER_303070,
        ENEMY_TRIPLE_RANGED_303080,
        ENEMY_RUSHER_304010,
        ENEMY_TRIPLE_RANGED_304030,
        ENEMY_ELITE_RUSHER_304040,
        ENEMY_ELITE_LEADER_304050,
        ENEMY_STALKER_304060,
        ENEMY_SPRAYER_304070,
        ENEMY_ANNIHILATOR_304080,
        ENEMY_RUSHER_305010,
        ENEMY_DEVOURER_305020,
        ENEMY_ELITE_DEVOURER_305030,
        ENEMY_ELITE_RANGED_305040,
        ENEMY_ELITE_STALKER_305050,
        ENEMY_SPRAYER_305070,
        ENEMY_LEADER_305080,
        ENEMY_TELEPORTER_305090
    }
}

namespace Gatekeeper.Utility.SceneHelper
{
    public enum SceneDesignation
    {
        Aurora1,
        Aurora2,
        Celestium1,
        Celestium2,
        Purgatory1,
        Purgatory2,
        Aridune1,
        Aridune2,
        Palium1,
        Palium2
    }
}

namespace Gatekeeper.Utility
{
    public enum DamageType
    {
        Physical
    }
}

namespace Gatekeeper.Enemy.Base
{
    public interface IEnemy
    {
    }
}

namespace Gatekeeper.Enemy.Base.Data
{
    /// <summary>The enemy that spawns from one pool item.</summary>
    public record EnemyCharacterInfo(Gatekeeper.PoolScripts.PoolItemID PoolItemID);
}

namespace Gatekeeper.CameraScripts.HUD.SkillPanelStuff
{
    public enum SkillType
    {
        Skill1,
        Skill2,
        Skill3
    }
}

namespace Gatekeeper.General.Events.Characters
{
    public record EventClientCharacterSkillUsed(SkillType SkillType);

    public record EventOwnerCharacterHitSomething(bool WasEnemyAtFullHealth);
}

namespace Gatekeeper.General.Events.Enemies
{
    public record EventClientEnemyDied;
}

namespace Gatekeeper.Items
{
    public enum ItemID
    {
        None
    }

    public class ItemController : MonoBehaviour
    {
        public ItemID ItemID { get; set; }

        /// <summary>Set by the game once the character holds the item.</summary>
        public bool IsItemInInventory { get; set; }

        public CharData? charData;
    }
}

namespace Gatekeeper.Char_Scripts.General.CharData
{
    /// <summary>A character's stats; the plug-in changes the running totals below.</summary>
    public record CharData
    {
        public DamageData DamageData { get; } = new();
        public HealthData HealthData { get; } = new();
    }

    public record DamageData
    {
        public float ExtraCritDamagePercent { get; private set; }
        public float ExtraDamage { get; private set; }
        public float DamageFromSkillsTemporary { get; private set; }
        public float ElementalDamageFromEvolution { get; private set; }

        public void AddExtraCritDamagePercent(float value) => ExtraCritDamagePercent += value;
        public void RemoveExtraCritDamagePercent(float value) => ExtraCritDamagePercent -= value;
        public void AddExtraDamage(float value) => ExtraDamage += value;
        public void RemoveExtraDamage(float value) => ExtraDamage -= value;
        public void AddDamageFromSkillsTemporary(float value) => DamageFromSkillsTemporary += value;
        public void RemoveDamageFromSkillsTemporary(float value) => DamageFromSkillsTemporary -= value;
        public void AddElementalDamageFromEvolution(float value) => ElementalDamageFromEvolution += value;
    }

    public record HealthData
    {
        public float HealthRegenerationFromEvolution { get; private set; }

        public void AddHealthRegenerationFromEvolution(float value) => HealthRegenerationFromEvolution += value;
    }
}
