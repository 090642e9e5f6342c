using Gatekeeper.General.Predictor;
using GKAPI.Difficulties;

namespace RiftVariety;

/// <summary>The difficulties this plug-in added, so that a scene load can tell whether the run is on one of them.</summary>
internal static class RiftVarietyState
{
    internal static GkDifficulty? ChaosDifficulty;
    internal static GameDifficulty ChaosGameDifficulty;
    internal static GkDifficulty? RiftstormDifficulty;
    internal static GameDifficulty RiftstormGameDifficulty;
    internal static GkDifficulty? SingularityDifficulty;
    internal static GameDifficulty SingularityGameDifficulty;
    internal static GkDifficulty? PackHuntDifficulty;
    internal static GameDifficulty PackHuntGameDifficulty;

    internal static void OnSceneLoad(string sceneName)
    {
        var added = new[]
        {
            (ChaosGameDifficulty, ChaosDifficulty),
            (RiftstormGameDifficulty, RiftstormDifficulty),
            (SingularityGameDifficulty, SingularityDifficulty),
            (PackHuntGameDifficulty, PackHuntDifficulty)
        };
        foreach (var (gameDifficulty, difficulty) in added)
        {
            // A difficulty that was never added still holds the default game difficulty, so it is skipped.
            if (difficulty != null && gameDifficulty == GlobalPredictor.Difficulty)
            {
                Plugin.Log?.LogInfo($"Scene {sceneName} loaded on {difficulty.DifficultyName}");
                return;
            }
        }
    }
}
