// Stand-in for the Unity engine: the value types, game time and behaviours that the plug-in uses, and
// the engine's part of a frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public record struct Color(float r, float g, float b, float a = 1f);

public record struct Vector2Int(int x, int y);

public static class Mathf
{
    public static float Min(float a, float b) => System.Math.Min(a, b);
}

public class MonoBehaviour
{
}

public static class Time
{
    /// <summary>Seconds of game time since the start.</summary>
    public static float time { get; private set; }

    /// <summary>One frame: game time moves on, then the engine sends each behaviour its Update message.</summary>
    public static void Frame(float deltaTime, IEnumerable<MonoBehaviour> behaviours)
    {
        time += deltaTime;
        foreach (var behaviour in behaviours)
        {
            behaviour.GetType()
                .GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, null);
        }
    }
}
