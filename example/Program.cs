// Plays the host for the plug-in: BepInEx loads it, GKAPI starts it, and the game runs one character
// through the commands read from standard input.
using System;
using System.Linq;
using Gatekeeper.CameraScripts.HUD.SkillPanelStuff;
using Gatekeeper.Char_Scripts.General.CharData;
using Gatekeeper.General.Events.Characters;
using Gatekeeper.General.Events.Enemies;
using Gatekeeper.General.Predictor;
using Gatekeeper.Utility;
using Gatekeeper.Utility.SceneHelper;
using GKAPI.Difficulties;
using GKAPI.Enemies;
using GKAPI.Items;
using I2.Loc;
using RiftVariety;
using UnityEngine;
using EventHandler = GKAPI.EventHandler;

// BepInEx
new Plugin().Load();

// GKAPI
GKAPI.PluginManager.LoadPlugins();
// LoadPlugins has already run each plug-in's AddContent, so these registries hold everything that
// was added. The number printed is the GameDifficulty value each added difficulty was given.
foreach (var (gameDifficulty, difficulty) in DifficultiesAPI.Instance.Added)
    Console.WriteLine($"Difficulty {(int)gameDifficulty}: {difficulty}");
Console.WriteLine($"{EnemiesAPI.Instance.Templates.Count} knowing templates");
Console.WriteLine($"Items: {string.Join(", ", ItemAPI.Instance.Items.Select(item => item.Name))}");

// The game
var source = new LanguageSourceData { mLanguages = { new("English"), new("Russian") } };
// The handlers can find this source only once it is registered. Languages[1] read below is the
// Russian slot only because of the English, Russian order set here.
LocalizationManager.Sources.Add(source);
var character = new CharData();
// There is one controller per registered item, all bound to this character. Every command below
// drives all of them, and "give" only marks one of them as held.
var controllers = ItemAPI.Instance.CreateControllers(character);
// This is the default scene until a "scene" command replaces it, and the "enemies" lookup filters
// templates by it.
var scene = SceneDesignation.Aurora1;
const string Usage = "usage: scene <scene> <difficulty> | enemies <location number> | give <item> | skill <1-3> | firsthit [hurt] | hit | kill | damage <amount> | wait <seconds>";

// The loop ends when ReadLine returns null at the end of input.
while (Console.ReadLine() is { } line)
{
    // RemoveEmptyEntries lets repeated spaces through. An empty line becomes an empty array and
    // falls to the usage text.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        // Enum.TryParse also accepts numeric text such as "99", which IsDefined then rejects. The
        // helper Difficulty tries added difficulty names first, then the game's own names ignoring
        // case. Any failure makes this case miss, so usage is printed.
        case ["scene", var sceneName, var difficultyName] when Enum.TryParse(sceneName, out SceneDesignation loaded) && Enum.IsDefined(loaded) &&
            Difficulty(difficultyName) is { } difficulty:
            scene = loaded;
            // The difficulty is set before LoadScene is raised so that handlers see the new run's
            // difficulty.
            GlobalPredictor.Difficulty = difficulty;
            EventHandler.LoadScene?.Invoke(scene.ToString());
            // Index 1 is the Russian slot given the language order above. Only terms already
            // present in the source are printed.
            foreach (var term in source.mTerms.Where(t => t.Term.StartsWith("MENU.UI.DIFFICULTY.")))
                Console.WriteLine($"{term.Term} (Russian): {term.Languages[1]}");
            // continue skips the stats line, because no controller was touched.
            continue;
        case ["enemies", var number] when int.TryParse(number, out var location):
            // The first template wins whose difficulty and scene match and whose range contains
            // the location, where y == -1 means no upper bound. For example, with ranges (1,5),
            // (6,11) and (12,-1), location 12 or 40 picks the third.
            var template = EnemiesAPI.Instance.Templates.FirstOrDefault(t => t.Difficulty == GlobalPredictor.Difficulty && t.Scenes.Contains(scene) &&
                location >= t.LocationNumberRange.x && (t.LocationNumberRange.y == -1 || location <= t.LocationNumberRange.y));
            Console.WriteLine(template == null ? $"No knowing template for {scene} on {GlobalPredictor.Difficulty} at location {location}" : $"Template {template.Name}:");
            // A missing template yields an empty collection, so nothing is listed after the
            // message.
            foreach (var (enemy, probability) in template?.Enemies.Items ?? [])
                Console.WriteLine($"  {enemy.PoolItemID} {probability:0.0000}");
            continue;
        // Item names can contain spaces, so the remaining words are rejoined with single spaces
        // and compared ignoring case: "give rift   core" finds "Rift Core". An unknown name falls
        // to usage.
        case ["give", .. var itemName] when ItemAPI.Instance.Items.FirstOrDefault(i => i.Name.Equals(string.Join(" ", itemName), StringComparison.OrdinalIgnoreCase)) is { } item:
            // Single throws if the item has no controller or more than one.
            controllers.Single(c => c.ItemID == item.GetItemID).IsItemInInventory = true;
            break;
        // "skill 2" becomes Skill2, and only 1 to 3 name a member.
        case ["skill", var number] when Enum.TryParse($"Skill{number}", out SkillType skill) && Enum.IsDefined(skill):
            controllers.ForEach(c => c.OwnerHandleSkillUsed(new(skill)));
            break;
        // A bare "firsthit" means the enemy was at full health, while "firsthit hurt" passes
        // false. Both the first-hit and the ordinary hit handlers run, in that order, so a first
        // hit also counts as a hit.
        case ["firsthit", .. var hurt] when hurt is [] or ["hurt"]:
            controllers.ForEach(c => c.OwnerHandleFirstSkillHit(null!, new(hurt is [])));
            controllers.ForEach(c => c.OwnerSkillHit(null!, new(hurt is [])));
            break;
        case ["hit"]:
            controllers.ForEach(c => c.OwnerSkillHit(null!, new(false)));
            break;
        case ["kill"]:
            controllers.ForEach(c => c.OwnerHandleOnEnemyDied(new()));
            break;
        case ["damage", var number] when float.TryParse(number, out var amount):
            controllers.ForEach(c => c.OwnerHandleDamageTaken(DamageType.Physical, amount));
            break;
        // Negative or unparsable waits fall to usage.
        case ["wait", var number] when float.TryParse(number, out var seconds) && seconds >= 0:
            Time.Frame(seconds, controllers);
            break;
        default:
            Console.WriteLine(Usage);
            // continue keeps the stats line from following the usage text.
            continue;
    }

    // This line is printed after every command that reached the controllers.
    Console.WriteLine($"t={Time.time:0.#}s {character.DamageData} {character.HealthData}");
}

// An added difficulty by its name, or one of the game's own.
static GameDifficulty? Difficulty(string name) =>
    DifficultiesAPI.Instance.Added.Where(a => a.Difficulty.DifficultyName == name).Select(a => (GameDifficulty?)a.GameDifficulty).FirstOrDefault()
    ?? (Enum.TryParse(name, true, out GameDifficulty own) && Enum.IsDefined(own) ? own : null);
