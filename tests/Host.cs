using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game's singletons and Harmony's patches are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FollowUpMod.Tests;

/// <summary>Loads the plug-in once, as the example does for BepInEx and Unity.</summary>
internal static class Host
{
    internal static string LoadOutput;
    internal static readonly GameObject Manager = Load();

    private static GameObject Load()
    {
        File.Delete(FollowUpMod.Diag.Path);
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

    internal static string Diag() { return File.ReadAllText(FollowUpMod.Diag.Path); }
}

/// <summary>A fresh game session: the game's singletons, a Steam lobby and a started RoguelikeManager.</summary>
internal sealed class World
{
    private static ulong _lobbyId;
    internal readonly Root Root = new Root();
    internal readonly NetworkingManager Net;
    internal readonly RoguelikeManager Roguelike;
    internal readonly CharacterChoiceManager Choice = new CharacterChoiceManager();
    internal readonly Steamworks.Data.Lobby Lobby = new Steamworks.Data.Lobby(++_lobbyId);

    internal World(bool multiplayer = true, bool roguelike = true, bool server = true)
    {
        _ = Host.Manager;
        Net = NetworkingManager.Instance = new NetworkingManager
        {
            NetworkManager = new Burst2Flame.Observable.Observer<Root> { Root = Root },
            IsServer = server
        };
        Burst2Flame.Game.Instance = new Burst2Flame.Game { RoguelikeModeActive = roguelike };
        GameLogic.instance = new GameLogic();
        // The session starts before its lobby exists, so starting it publishes nothing.
        SteamManager.instance = null;
        Root.PlayingMultiplayer = multiplayer;
        SteamManager.instance = new SteamManager { CurrentLobby = Lobby };
        var manager = new GameObject("RoguelikeManager");
        Roguelike = manager.AddComponent<RoguelikeManager>();
        manager.SendMessage("Start");
    }

    internal string Announced => Lobby.GetData(CoopLevelPolicy.LobbyKey);

    internal static Character Hero(string name, float level, float maxLevel = 20)
    {
        return new Character { CharacterName = name, ExperienceLevel = level, MaxLevel = maxLevel };
    }

    /// <summary>With Ana (level 8) in the party, selects Bia (level 3.5) and returns her.</summary>
    internal Character SelectBelowAnchor()
    {
        Root.PartyCharactersUnaccepted.Add(Hero("Ana", 8));
        var hero = Hero("Bia", 3.5f);
        Click(hero);
        return hero;
    }

    /// <summary>Clicks the character's tile on the choice screen, as the game does.</summary>
    internal void Click(Character character)
    {
        new CharacterChoiceItem { Character = character, CharacterChoiceManager = Choice }.MouseDown(0);
        Choice.ToggleSelectedCharacter(0);
    }
}
