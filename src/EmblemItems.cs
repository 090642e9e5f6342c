using BepInEx.Logging;
using GKAPI.Items;
using Gatekeeper.CameraScripts.HUD.SkillPanelStuff;
using Gatekeeper.Enemy.Base;
using Gatekeeper.General.Events.Characters;
using Gatekeeper.General.Events.Enemies;
using Gatekeeper.Utility;
using UnityEngine;

namespace RiftVariety;

// ──────────────────────────────────────────────────────────────────────────────
// VOID TRIAD
// After a Skill 3 (SkillType.Skill3) use, generates a Surge for 8 s granting:
//   • +15 flat skill damage
//   • +30 % crit damage
// Each enemy that dies during the Surge extends it by 1 s,
// up to a maximum extension of 5 s.
// ──────────────────────────────────────────────────────────────────────────────
public class VoidTriadItemController : CustomItemController
{
    // Surge duration
    private const float BaseDuration = 8f;
    // Extra duration per kill (cap below)
    private const float KillExtension = 1f;
    // Maximum total extension (stops at 5 s of extension = 13 s total)
    private const float MaxExtension = 5f;

    // Reward values
    private const float SurgeCritDamage = 0.30f;   // +30 % crit damage
    private const float SurgeDamage = 15f;          // +15 flat skill damage

    // Surge state
    private bool _surgeActive;
    private float _surgeEndTime;
    private float _extension; // tracks how much we've already extended

    // Called from Update to strip rewards when the surge expires.
    private void EndSurge()
    {
        _surgeActive = false;

        if (charData == null)
            return;

        try
        {
            charData.DamageData.RemoveExtraCritDamagePercent(SurgeCritDamage);
            charData.DamageData.RemoveExtraDamage(SurgeDamage);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"VoidTriad EndSurge failed: {ex.Message}");
        }
    }

    // Fires whenever the owner uses a Skill 3.
    public override void OwnerHandleSkillUsed(EventClientCharacterSkillUsed eventData)
    {
        if (!this.IsItemInInventory)
            return;

        if (eventData.SkillType != SkillType.Skill3)
            return;

        if (charData == null)
            return;

        // A refresh keeps the kill extensions already earned. With _extension at 3, the new end is
        // now + 8 + 3 = now + 11 s. _extension is reset only when a new surge starts.
        if (_surgeActive)
        {
            // Surge already running — just refresh the timer; don't stack rewards.
            _surgeEndTime = Time.time + BaseDuration + _extension;
            return;
        }

        try
        {
            charData.DamageData.AddExtraCritDamagePercent(SurgeCritDamage);
            charData.DamageData.AddExtraDamage(SurgeDamage);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"VoidTriad StartSurge failed: {ex.Message}");
            return;
        }

        // State is set only after both bonuses were added, so a failed add leaves the surge
        // inactive and Update has nothing to remove.
        _extension = 0f;
        _surgeActive = true;
        _surgeEndTime = Time.time + BaseDuration;
    }

    // Fires every time an enemy dies during the surge — extend timer if still active.
    public override void OwnerHandleOnEnemyDied(EventClientEnemyDied eventData)
    {
        // _extension grows from 0 in steps of 1, so this check stops it at exactly MaxExtension. A
        // surge with no refresh lasts at most 8 + 5 = 13 s.
        if (!_surgeActive || _extension >= MaxExtension)
            return;

        _extension += KillExtension;
        // The end time is shifted rather than reset, so a kill adds 1 s to whatever time remains.
        _surgeEndTime += KillExtension;
    }

    private void Update()
    {
        // Expiry is checked against Time.time each frame. EndSurge clears _surgeActive, so removal
        // runs once per surge.
        if (_surgeActive && Time.time >= _surgeEndTime)
            EndSurge();
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// MONOCLE
// On the first skill hit against a full-health enemy, gain +20 % crit damage.
// Stacks up to 3×, triggering on subsequent full-health hits, each refreshing
// the duration to 5 s.
// ──────────────────────────────────────────────────────────────────────────────
public class MonocleItemController : CustomItemController
{
    private const float CritDamagePerStack = 0.20f;
    private const int   MaxStacks          = 3;
    private const float Duration           = 5f;

    private int   _stacks;
    private float _stackExpiry;

    // Fires on the owner's first skill hit against an enemy.
    public override void OwnerHandleFirstSkillHit(IEnemy enemy, EventOwnerCharacterHitSomething eventData)
    {
        if (!this.IsItemInInventory)
            return;

        // Only proc if the enemy was at full HP before the hit.
        if (!eventData.WasEnemyAtFullHealth)
            return;

        if (charData == null)
            return;

        // Reset stack timer window on every qualifying hit
        if (_stacks == 0)
            _stackExpiry = Time.time + Duration;

        // At the cap a qualifying hit adds no crit damage; it only extends the window for the
        // stacks already held.
        if (_stacks >= MaxStacks)
        {
            // Refresh the expiry (don't need to do anything else — reward already applied)
            _stackExpiry = Time.time + Duration;
            return;
        }

        try
        {
            charData.DamageData.AddExtraCritDamagePercent(CritDamagePerStack);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"Monocle proc failed: {ex.Message}");
            return;
        }

        // Count and expiry change only after the add succeeds, so _stacks matches the crit damage
        // actually granted.
        _stacks++;
        _stackExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_stacks > 0 && Time.time >= _stackExpiry)
        {
            // Remove all stacks worth of crit damage
            try
            {
                // All stacks share one expiry and are removed together. Three stacks remove 0.20 ×
                // 3 = 0.60.
                this.charData?.DamageData.RemoveExtraCritDamagePercent(CritDamagePerStack * _stacks);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"Monocle expiry failed: {ex.Message}");
            }

            // Cleared even when removal threw, so the expiry check does not retry every frame.
            _stacks = 0;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// GREAVES
// On an enemy dying, gain +5 flat damage for 4 s.
// Stacks up to 4× (+20 flat damage at peak). Each kill refreshes the duration.
// ──────────────────────────────────────────────────────────────────────────────
public class GreavesItemController : CustomItemController
{
    private const float DamagePerStack = 5f;
    private const int MaxStacks = 4;
    private const float Duration = 4f;

    private int _stacks;
    private float _stackExpiry;

    // Fires whenever an enemy dies.
    public override void OwnerHandleOnEnemyDied(EventClientEnemyDied eventData)
    {
        if (!this.IsItemInInventory)
            return;

        if (charData == null)
            return;

        // At 4 stacks a kill only refreshes the timer; the bonus stays at 5 × 4 = 20.
        if (_stacks >= MaxStacks)
        {
            // Refresh expiry
            _stackExpiry = Time.time + Duration;
            return;
        }

        try
        {
            charData.DamageData.AddExtraDamage(DamagePerStack);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"Greaves proc failed: {ex.Message}");
            return;
        }

        _stacks++;
        _stackExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_stacks > 0 && Time.time >= _stackExpiry)
        {
            try
            {
                // All stacks expire together. Four stacks remove 5 × 4 = 20 flat damage at once.
                this.charData?.DamageData.RemoveExtraDamage(DamagePerStack * _stacks);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"Greaves expiry failed: {ex.Message}");
            }

            _stacks = 0;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// AEGIS
// On taking damage, gain +8 flat skill damage for 6 s.
// Stacks to a maximum of 5× (+40 flat skill damage at peak).
// Each trigger refreshes the duration of ALL active stacks.
// ──────────────────────────────────────────────────────────────────────────────
public class AegisItemController : CustomItemController
{
    private const float DamagePerStack = 8f;
    private const int   MaxStacks      = 5;
    private const float Duration       = 6f;

    private int   _stacks;
    private float _stackExpiry;

    // Fires whenever the owner takes damage.
    public override void OwnerHandleDamageTaken(DamageType damageType, float damageTaken)
    {
        // Events with zero or negative damage neither add a stack nor refresh the timer.
        if (!this.IsItemInInventory || damageTaken <= 0f)
            return;

        if (charData == null)
            return;

        if (_stacks >= MaxStacks)
        {
            // Already at max — just refresh expiry.
            _stackExpiry = Time.time + Duration;
            return;
        }

        try
        {
            // This goes to the temporary skill-damage pool rather than AddExtraDamage, so expiry
            // must use the matching Remove call.
            charData.DamageData.AddDamageFromSkillsTemporary(DamagePerStack);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"Aegis proc failed: {ex.Message}");
            return;
        }

        _stacks++;
        _stackExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_stacks > 0 && Time.time >= _stackExpiry)
        {
            try
            {
                // Five stacks remove 8 × 5 = 40 skill damage at once.
                this.charData?.DamageData.RemoveDamageFromSkillsTemporary(DamagePerStack * _stacks);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"Aegis expiry failed: {ex.Message}");
            }

            _stacks = 0;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// FANG
// On an enemy dying, gain +3 flat health regeneration per second for 4 s.
// Stacks up to 5× (+15 regen at peak). Each kill refreshes the duration.
// ──────────────────────────────────────────────────────────────────────────────
public class FangItemController : CustomItemController
{
    private const float RegenPerStack = 3f;
    private const int MaxStacks       = 5;
    private const float Duration      = 4f;

    private int   _stacks;
    private float _stackExpiry;

    // Fires whenever an enemy dies.
    public override void OwnerHandleOnEnemyDied(EventClientEnemyDied eventData)
    {
        if (!this.IsItemInInventory)
            return;

        if (charData == null)
            return;

        if (_stacks >= MaxStacks)
        {
            _stackExpiry = Time.time + Duration;
            return;
        }

        try
        {
            charData.HealthData.AddHealthRegenerationFromEvolution(RegenPerStack);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"Fang proc failed: {ex.Message}");
            return;
        }

        _stacks++;
        _stackExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_stacks > 0 && Time.time >= _stackExpiry)
        {
            try
            {
                // Regen is taken back by adding the negative total. At full stacks that is −(3 ×
                // 5) = −15.
                this.charData?.HealthData.AddHealthRegenerationFromEvolution(-(RegenPerStack * _stacks));
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"Fang expiry failed: {ex.Message}");
            }

            _stacks = 0;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// RIFT CORE
// After every 4 skill hits, gain +30 % elemental damage for 6 s.
// The hit counter resets once the proc fires; completing another count
// while the proc is already active refreshes its duration.
// ──────────────────────────────────────────────────────────────────────────────
public class RiftCoreItemController : CustomItemController
{
    private const int HitsPerProc = 4;
    private const float ElementalPerProc = 0.30f;
    private const float Duration = 6f;

    private int _hitCounter;
    private bool _procActive;
    private float _procExpiry;

    // Fires after every skill hit the owner lands.
    public override void OwnerSkillHit(IEnemy enemy, EventOwnerCharacterHitSomething eventData)
    {
        if (!this.IsItemInInventory)
            return;

        if (charData == null)
            return;

        // Hits are counted even while the proc is active, so every 4th hit during it refreshes the
        // duration.
        _hitCounter++;

        if (_hitCounter < HitsPerProc)
            return;

        // The counter restarts whether this hit starts a proc or only refreshes one.
        _hitCounter = 0;

        if (_procActive)
        {
            // Refresh — don't stack the elemental damage further.
            _procExpiry = Time.time + Duration;
            return;
        }

        try
        {
            charData.DamageData.AddElementalDamageFromEvolution(ElementalPerProc);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"RiftCore proc failed: {ex.Message}");
            return;
        }

        _procActive = true;
        _procExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_procActive && Time.time >= _procExpiry)
        {
            try
            {
                // The bonus never exceeds one proc, so adding the negative of a single
                // ElementalPerProc removes it.
                this.charData?.DamageData.AddElementalDamageFromEvolution(-ElementalPerProc);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"RiftCore expiry failed: {ex.Message}");
            }

            _procActive = false;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// STORM TRIAD
// After using any skill three times, gain for 6 s:
//   • +20 flat skill damage
//   • +40 % crit damage
// Skill uses while the bonus is active refresh its duration.
// ──────────────────────────────────────────────────────────────────────────────
public class StormTriadItemController : CustomItemController
{
    private const int ChargesNeeded = 3;
    private const float CritDamage = 0.40f;
    private const float Damage = 20f;
    private const float Duration = 6f;

    private int _charges;
    private bool _procActive;
    private float _procExpiry;

    /// <summary>
    /// Counts every skill use regardless of SkillType.
    /// </summary>
    public override void OwnerHandleSkillUsed(EventClientCharacterSkillUsed eventData)
    {
        if (!this.IsItemInInventory)
            return;

        if (charData == null)
            return;

        // While the proc is active, uses only refresh the timer and build no charges. After
        // expiry, three fresh uses are needed again.
        if (_procActive)
        {
            _procExpiry = Time.time + Duration;
            return;
        }

        _charges++;

        if (_charges < ChargesNeeded)
            return;

        _charges = 0;

        try
        {
            charData.DamageData.AddExtraCritDamagePercent(CritDamage);
            charData.DamageData.AddExtraDamage(Damage);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"StormTriad proc failed: {ex.Message}");
            return;
        }

        _procActive = true;
        _procExpiry = Time.time + Duration;
    }

    private void Update()
    {
        if (_procActive && Time.time >= _procExpiry)
        {
            try
            {
                this.charData?.DamageData.RemoveExtraCritDamagePercent(CritDamage);
                this.charData?.DamageData.RemoveExtraDamage(Damage);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"StormTriad expiry failed: {ex.Message}");
            }

            _procActive = false;
        }
    }
}


// ──────────────────────────────────────────────────────────────────────────────
// TIDE TRIAD
// On taking damage, gain regen equal to 20% of that hit for 5 s.
// Flat regen accumulates up to a cap; each hit refreshes the duration,
// also once the cap is reached.
// ──────────────────────────────────────────────────────────────────────────────
public class TideTriadItemController : CustomItemController
{
    private const float RegenPerDamage = 0.20f;
    private const float MaxRegen = 12f;
    private const float Duration = 5f;

    private float _regenAmount;
    private float _tideExpiry;

    public override void OwnerHandleDamageTaken(DamageType damageType, float damageTaken)
    {
        if (!this.IsItemInInventory || damageTaken <= 0f)
            return;

        if (charData == null)
            return;

        // Gain is capped by the headroom left under MaxRegen. With 10 already held, a 30-damage
        // hit gives min(30 × 0.20, 12 − 10) = min(6, 2) = 2.
        float gain = Mathf.Min(damageTaken * RegenPerDamage, MaxRegen - _regenAmount);
        // At the cap the gain is 0 and cannot go negative, because _regenAmount never exceeds
        // MaxRegen. The hit then only refreshes the duration.
        if (gain <= 0f)
        {
            _tideExpiry = Time.time + Duration;
            return;
        }

        try
        {
            charData.HealthData.AddHealthRegenerationFromEvolution(gain);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"TideTriad proc failed: {ex.Message}");
            return;
        }

        // _regenAmount holds exactly the total that was added, so expiry takes back that same
        // total.
        _regenAmount += gain;
        _tideExpiry = Time.time + Duration;
    }

    private void Update()
    {
        // _regenAmount > 0 serves as the active flag; there is no separate bool.
        if (_regenAmount > 0f && Time.time >= _tideExpiry)
        {
            try
            {
                this.charData?.HealthData.AddHealthRegenerationFromEvolution(-_regenAmount);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"TideTriad expiry failed: {ex.Message}");
            }

            _regenAmount = 0f;
        }
    }
}
