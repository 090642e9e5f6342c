/*
 * Tests what the plug-in registers at start-up and what its scene-load handler does. Every test
 * reads Host.Plugin first, and the registries are static singletons, so indexes such as Added[0]
 * refer to the plug-in's own additions. Source replaces all localization sources with one fresh
 * source holding only the given languages. The handler therefore writes into that source, and the
 * test can inspect it.
 */
using System.Linq;
using Gatekeeper.General.Predictor;
using Gatekeeper.PoolScripts;
using GKAPI;
using GKAPI.Difficulties;
using GKAPI.Enemies;
using GKAPI.Items;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace RiftVariety.Tests;

public class PluginTests
{
    [Fact]
    public void AddsFourDifficultiesWithMixedEnemyTemplates()
    {
        _ = Host.Plugin;
        var added = DifficultiesAPI.Instance.Added;
        Assert.Equal(new[] { "Chaos", "Riftstorm", "Singularity", "PackHunt" }, added.Select(a => a.Difficulty.DifficultyName));
        // Added difficulties are numbered straight after Insane (3), in the order they were added.
        Assert.Equal(new[] { 4, 5, 6, 7 }, added.Select(a => (int)a.GameDifficulty));
        Assert.Equal(("330%", 3.3f, 1.3f), added[0].Difficulty.DifficultyValues);
        Assert.Equal(1f, added[2].Difficulty.GameEventsData.Item4!.EachEvent);
        Assert.Equal((2.1f, 18f, 2.0f, 1.0f, -40f, 200f), added[3].Difficulty.ArenaValues);

        var templates = EnemiesAPI.Instance.Templates;
        Assert.Equal(60, templates.Select(t => t.Name).Distinct().Count());
        // Each template lists every one of the 36 PoolItemID values, including those with zero
        // probability.
        Assert.All(templates, t => Assert.Equal(36, t.Enemies.Items.Count));
        Assert.All(templates, t => Assert.Equal(1f, t.Enemies.Items.Sum(item => item.Probability), 4));

        // Scenes are compared by reference, so each template must hold the TemplateHelper list
        // itself.
        var chaosAurora = templates.Where(t => t.Difficulty == added[0].GameDifficulty && t.Scenes == TemplateHelper.AuroraScenes).ToList();
        Assert.Equal(new[] { "EST_1XX 1Loop_330", "EST_1XX 2Loop_330", "EST_1XX 3Loop_330" }, chaosAurora.Select(t => t.Name));
        Assert.Equal(new Vector2Int[] { new(1, 5), new(6, 11), new(12, -1) }, chaosAurora.Select(t => t.LocationNumberRange));
        // 0.85f / 11 is an even split of 0.85 over 11 entries, and 0.0375f * 2 / 9 is twice a
        // ninth of 0.0375.
        Assert.Equal(0.85f / 11, Probability(chaosAurora[0], PoolItemID.ENEMY_STALKER_301010), 5);
        Assert.Equal(0.0375f * 2 / 9, Probability(chaosAurora[0], PoolItemID.ENEMY_ELITE_RANGED_302060), 5);

        var singularityPalium = templates.Single(t => t.Name == "EST_5XX 3Loop_666");
        Assert.Equal(TemplateHelper.PaliumScenes, singularityPalium.Scenes);
        // A zero-probability enemy is still present, otherwise Single would throw.
        Assert.Equal(0f, Probability(singularityPalium, PoolItemID.ENEMY_LEADER_305080));
        Assert.Equal(0.25f / 9, Probability(singularityPalium, PoolItemID.ENEMY_RUSHER_304010), 5);
    }

    [Fact]
    public void AddContentAfterPreInitAddsNothing()
    {
        _ = Host.Plugin;
        var counts = (DifficultiesAPI.Instance.Added.Count, EnemiesAPI.Instance.Templates.Count, ItemAPI.Instance.Items.Count);

        // By now LoadPlugins has set State to Init. Calling AddContent again must log this error,
        // which Host.Logged returns, and leave all three counts unchanged.
        Assert.Contains("[Error  :RiftVariety] Content has to be added during PreInit!", Host.Logged(Host.Plugin.AddContent));
        Assert.Equal(counts, (DifficultiesAPI.Instance.Added.Count, EnemiesAPI.Instance.Templates.Count, ItemAPI.Instance.Items.Count));
    }

    [Fact]
    public void SceneLoadSetsRussianTermsAndRecognisesTheRun()
    {
        // The second language is named "Русский", not "Russian", and the test expects the handler
        // to fill it anyway.
        var source = Source("English", "Русский");
        var chaos = source.AddTerm("MENU.UI.DIFFICULTY.CHAOS");
        GlobalPredictor.Difficulty = DifficultiesAPI.Instance.Added[0].GameDifficulty;

        var log = Host.Logged(() => EventHandler.LoadScene!("Aurora1"));
        // Only index 1 is written, so the English slot of the existing term stays empty.
        Assert.Equal(new[] { "", "Хаос: <b>330%</b>" }, chaos.Languages);
        Assert.Equal("Буря Разлома: <b>430%</b>", source.GetTermData("MENU.UI.DIFFICULTY.RIFTSTORM")!.Languages[1]);
        Assert.Equal("Стая: <b>987%</b>", source.GetTermData("MENU.UI.DIFFICULTY.PACKHUNT")!.Languages[1]);
        // Three terms are expected: the existing CHAOS plus RIFTSTORM and PACKHUNT. No term is
        // expected for Singularity.
        Assert.Equal(3, source.mTerms.Count);
        Assert.Contains("Scene Aurora1 loaded on Chaos", log);

        // Insane is one of the game's own difficulties, so no "loaded on" line is expected.
        GlobalPredictor.Difficulty = GameDifficulty.Insane;
        Assert.DoesNotContain("loaded on", Host.Logged(() => EventHandler.LoadScene!("Aurora1")));
    }

    [Fact]
    public void SceneLoadWithoutRussianWarnsAndChangesNothing()
    {
        var source = Source("English");

        // With only English present, the handler is expected to warn and add no terms.
        Assert.Contains("Russian language not found", Host.Logged(() => EventHandler.LoadScene!("Palium1")));
        Assert.Empty(source.mTerms);
    }

    private static float Probability(KnowingTemplate template, PoolItemID id) =>
        template.Enemies.Items.Single(item => item.Value.PoolItemID == id).Probability;

    private static LanguageSourceData Source(params string[] languages)
    {
        _ = Host.Plugin;
        var source = new LanguageSourceData();
        source.mLanguages.AddRange(languages.Select(name => new LanguageData(name)));
        // LocalizationManager.Sources is static, so sources left by earlier tests are cleared
        // first.
        LocalizationManager.Sources.Clear();
        LocalizationManager.Sources.Add(source);
        return source;
    }
}
