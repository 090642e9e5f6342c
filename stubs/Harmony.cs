// Stand-in for the overload that BepInEx's build of Harmony adds: patch a whole assembly under one id.
// It hands on to the served Lib.Harmony.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyAssemblyExtensions
{
    extension(Harmony)
    {
        public static Harmony CreateAndPatchAll(Assembly assembly, string id)
        {
            var harmony = new Harmony(id);
            harmony.PatchAll(assembly);
            return harmony;
        }
    }
}
