/*
 * Tests each item controller the plug-in registers by driving its handlers and checking the bonus
 * totals on a fresh CharData. The constructor reads Host.Plugin before asking ItemAPI for
 * controllers, so any registration that triggers is already done. Hold marks one controller as
 * held and returns it, and AssertTotals compares all five character totals at once. AssertExpires
 * advances time to just short of and just past a bonus's duration. The character is new for each
 * test, but the item registry is static and shared.
 */
using System.Collections.Generic;
using System.Linq;
using Gatekeeper.CameraScripts.HUD.SkillPanelStuff;
using Gatekeeper.Char_Scripts.General.CharData;
using Gatekeeper.General.Events.Characters;
using Gatekeeper.General.Events.Enemies;
using Gatekeeper.Utility;
using GKAPI.Items;
using UnityEngine;
using Xunit;

namespace RiftVariety.Tests;

/// <summary>Each item's controller, as the game makes it for a fresh character from what AddContent registered.</summary>
public class ItemTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with all totals at zero.
    /// </summary>
    private readonly CharData _character = new();
    private readonly List<CustomItemController> _controllers;

    public ItemTests()
    {
        // The discarded read must come first: CreateControllers only sees registrations that exist
        // at that moment.
        _ = Host.Plugin;
        _controllers = ItemAPI.Instance.CreateControllers(_character);
    }

    [Fact]
    public void RegistersEightItemsEachWithItsController()
    {
        // Item ids are handed out in AddItem order, so this also fixes which id each name gets.
        Assert.Equal(
            new[] { "Void Triad", "Monocle", "Greaves", "Aegis", "Fang", "Rift Core", "Storm Triad", "Tide Triad" },
            ItemAPI.Instance.Items.Select(item => item.Name));
        // The controller list follows AddItemController order, one controller per registration.
        Assert.Equal(
            new[] { typeof(VoidTriadItemController), typeof(MonocleItemController), typeof(GreavesItemController), typeof(AegisItemController),
                typeof(FangItemController), typeof(RiftCoreItemController), typeof(StormTriadItemController), typeof(TideTriadItemController) },
            _controllers.Select(controller => controller.GetType()));
    }

    [Fact]
    public void VoidTriadSurgeLastsEightSecondsPlusAtMostFiveFromKills()
    {
        var item = Hold("Void Triad");
        item.OwnerHandleSkillUsed(new(SkillType.Skill3));
        item.OwnerHandleSkillUsed(new(SkillType.Skill3));
        AssertTotals(crit: 0.3f, damage: 15f);

        for (var i = 0; i < 6; i++)
            item.OwnerHandleOnEnemyDied(new());
        // Six kills exceed the cap of five extra seconds, so the surge lasts 8 + 5 = 13 seconds.
        AssertExpires(item, 13f, () => AssertTotals(crit: 0.3f, damage: 15f));
    }

    [Fact]
    public void MonocleStacksThreeTimesOnFullHealthHits()
    {
        var item = Hold("Monocle");
        for (var i = 0; i < 4; i++)
            item.OwnerHandleFirstSkillHit(null!, new(true));
        // Four qualifying hits against a cap of three stacks total 0.6 crit, which is 0.2 per
        // stack.
        AssertExpires(item, 5f, () => AssertTotals(crit: 0.6f));
    }

    [Fact]
    public void GreavesStacksFourTimesOnKills()
    {
        var item = Hold("Greaves");
        for (var i = 0; i < 5; i++)
            item.OwnerHandleOnEnemyDied(new());
        // Five kills against a cap of four total 20 damage, which is 5 per stack.
        AssertExpires(item, 4f, () => AssertTotals(damage: 20f));
    }

    [Fact]
    public void AegisStacksFiveTimesOnDamageTaken()
    {
        var item = Hold("Aegis");
        for (var i = 0; i < 6; i++)
            item.OwnerHandleDamageTaken(DamageType.Physical, 10f);
        // Six hits against a cap of five total 40 skill damage, which is 8 per stack.
        AssertExpires(item, 6f, () => AssertTotals(skillDamage: 40f));
    }

    [Fact]
    public void FangStacksFiveTimesOnKills()
    {
        var item = Hold("Fang");
        for (var i = 0; i < 6; i++)
            item.OwnerHandleOnEnemyDied(new());
        // Six kills against a cap of five total 15 regeneration, which is 3 per stack.
        AssertExpires(item, 4f, () => AssertTotals(regen: 15f));
    }

    [Fact]
    public void RiftCoreProcsOnceEveryFourSkillHits()
    {
        var item = Hold("Rift Core");
        for (var i = 0; i < 3; i++)
            item.OwnerSkillHit(null!, new(false));
        AssertTotals();

        // Eight hits in all reach a fourth hit twice, at hits 4 and 8, and the asserted 0.3 is the
        // total after both.
        for (var i = 0; i < 5; i++)
            item.OwnerSkillHit(null!, new(false));
        AssertExpires(item, 6f, () => AssertTotals(elemental: 0.3f));
    }

    [Fact]
    public void StormTriadProcsOnTheThirdSkillUse()
    {
        var item = Hold("Storm Triad");
        item.OwnerHandleSkillUsed(new(SkillType.Skill1));
        item.OwnerHandleSkillUsed(new(SkillType.Skill2));
        AssertTotals();

        // The third use, the second Skill1 here, is the one that procs. The totals are checked
        // after a fourth use, Skill3.
        item.OwnerHandleSkillUsed(new(SkillType.Skill1));
        item.OwnerHandleSkillUsed(new(SkillType.Skill3));
        AssertExpires(item, 6f, () => AssertTotals(crit: 0.4f, damage: 20f));
    }

    [Fact]
    public void TideTriadGrantsAFifthOfDamageUpToTwelveRegen()
    {
        var item = Hold("Tide Triad");
        // A fifth of 50 gives 10 regeneration. A second 50 would make 20, but the cap holds it at
        // 12.
        item.OwnerHandleDamageTaken(DamageType.Physical, 50f);
        AssertTotals(regen: 10f);

        item.OwnerHandleDamageTaken(DamageType.Physical, 50f);
        AssertExpires(item, 5f, () => AssertTotals(regen: 12f));
    }

    [Fact]
    public void GuardsGrantNothing()
    {
        // Nothing is held yet, so IsItemInInventory is false and every event must grant nothing.
        foreach (var item in _controllers)
        {
            item.OwnerHandleSkillUsed(new(SkillType.Skill3));
            item.OwnerHandleFirstSkillHit(null!, new(true));
            item.OwnerHandleOnEnemyDied(new());
            item.OwnerHandleDamageTaken(DamageType.Physical, 10f);
        }
        AssertTotals();

        // These items are held, but each event misses its condition: Skill1 instead of Skill3, a
        // hit on a hurt enemy, or zero damage.
        Hold("Void Triad").OwnerHandleSkillUsed(new(SkillType.Skill1));
        Hold("Monocle").OwnerHandleFirstSkillHit(null!, new(false));
        Hold("Aegis").OwnerHandleDamageTaken(DamageType.Physical, 0f);
        Hold("Tide Triad").OwnerHandleDamageTaken(DamageType.Physical, 0f);
        AssertTotals();
    }

    /// <summary>
    /// Single throws unless the name is registered exactly once. Setting IsItemInInventory does
    /// what the game does when the character gets the item.
    /// </summary>
    private CustomItemController Hold(string name)
    {
        var itemID = ItemAPI.Instance.Items.Single(item => item.Name == name).GetItemID;
        var controller = _controllers.Single(c => c.ItemID == itemID);
        controller.IsItemInInventory = true;
        return controller;
    }

    /// <summary>The bonus still holds just before its time is up, and Update takes all of it back just after.</summary>
    private void AssertExpires(CustomItemController item, float duration, System.Action assertBonus)
    {
        assertBonus();
        // For a 4-second bonus, a 3.9-second frame keeps the bonus, and the next 0.2-second frame
        // reaches 4.1 seconds, past expiry.
        Time.Frame(duration - 0.1f, new[] { item });
        assertBonus();
        Time.Frame(0.2f, new[] { item });
        AssertTotals();
    }

    private void AssertTotals(float crit = 0f, float damage = 0f, float skillDamage = 0f, float elemental = 0f, float regen = 0f)
    {
        // Comparing to 4 decimal places absorbs float rounding in sums such as 0.1f + 0.2f.
        Assert.Equal(crit, _character.DamageData.ExtraCritDamagePercent, 4);
        Assert.Equal(damage, _character.DamageData.ExtraDamage, 4);
        Assert.Equal(skillDamage, _character.DamageData.DamageFromSkillsTemporary, 4);
        Assert.Equal(elemental, _character.DamageData.ElementalDamageFromEvolution, 4);
        Assert.Equal(regen, _character.HealthData.HealthRegenerationFromEvolution, 4);
    }
}
