using System;
using System.IO;
using GKAPI;
using RiftVariety;
using Xunit;

// The stand-ins hold static state, as the game does, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RiftVariety.Tests;

/// <summary>Joins the plug-in once, as the host does: BepInEx loads it, then GKAPI starts the plug-ins.</summary>
internal static class Host
{
    public static readonly Plugin Plugin = Start();

    private static Plugin Start()
    {
        var plugin = new Plugin();
        plugin.Load();
        PluginManager.LoadPlugins();
        return plugin;
    }

    /// <summary>Runs the action and returns what it logged.</summary>
    public static string Logged(Action action)
    {
        _ = Plugin;
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString();
    }
}
