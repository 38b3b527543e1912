using System;
using System.IO;
using FollowUpMod;
using UnityEngine;
using Xunit;

// The game's singletons and Harmony's patches are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FollowUpMod.Tests;

/// <summary>Loads the plug-in once, as the example does for BepInEx and Unity.</summary>
internal static class Host
{
    internal static readonly string DiagPath = Path.Combine(BepInEx.Paths.BepInExRootPath, "FollowUpMod.diag.log");
    internal static string LoadOutput;
    internal static readonly GameObject Manager = Load();

    private static GameObject Load()
    {
        File.Delete(DiagPath);
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        var manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<FollowUpModPlugin>();
        manager.SendMessage("Start");
        Console.SetOut(console);
        LoadOutput = output.ToString();
        return manager;
    }

    internal static string Diag() { return File.ReadAllText(DiagPath); }
}
