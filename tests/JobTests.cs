/*
 * Exercises each job the plug-in performs, through the game's own calls on a shared Host and on
 * fresh World setups. The jobs covered are patching eight game methods at load, a delayed
 * hook-state report, promoting a selected character to the party's anchor level and undoing it,
 * and skipping saves of promoted characters. The rest are publishing the party minimum to the
 * lobby, restoring levels when the session ends, and ordering and driving the level-up stages.
 * Several tests match Host's load and diagnostic text by substring, so they depend on the exact
 * wording of those logs.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace FollowUpMod.Tests;

/// <summary>One test for each job of the plug-in, driven through the game's own calls.</summary>
public class JobTests
{
    [Fact]
    public void Load_PatchesAllEightTargets()
    {
        // Reading Host.Manager first makes sure the plug-in has loaded before patch info is read.
        // Each of the eight targets must then list the plug-in's Guid among its patch owners.
        Assert.NotNull(Host.Manager);
        MethodBase[] targets =
        {
            AccessTools.Method(typeof(CharacterChoiceManager), "ToggleSelectedCharacter"),
            AccessTools.Method(typeof(Character), "Save"),
            AccessTools.Method(typeof(Root), "set_PlayingMultiplayer"),
            AccessTools.Method(typeof(NetworkingManager), "ExecuteExitToMainMenu"),
            AccessTools.Method(typeof(Character), "get_Level"),
            AccessTools.Method(typeof(CharacterChoiceItem), "MouseDown"),
            AccessTools.Method(typeof(RoguelikeManager), "Start"),
            AccessTools.Method(typeof(RoguelikeManager), "ConfirmLevelUpSelection"),
        };
        foreach (var target in targets)
        {
            var info = Harmony.GetPatchInfo(target);
            Assert.Contains(FollowUpModPlugin.Guid, info.Owners);
        }
        // Splitting on the marker gives one more piece than there are occurrences, so length minus
        // one counts the patch-applied lines; exactly eight are expected, one per target.
        Assert.Equal(8, Host.LoadOutput.Split("FU: patch aplicado").Length - 1);
        Assert.Contains("ativo: 8/8 patches; metodos patcheados=8", Host.LoadOutput);
        Assert.Contains("Awake 0.1.0 obj=BepInEx_Manager", Host.Diag());
        Assert.Contains("Assembly-CSharp carregado x1", Host.Diag());
    }

    [Fact]
    public void LateReport_WritesHookStateAfterTwentySeconds()
    {
        Assert.Contains("Start vivo; activeInHierarchy=True obj=BepInEx_Manager", Host.Diag());
        // At one second per frame, nineteen Update calls add up to nineteen seconds and must not
        // yet produce a state line. Two more push the total past twenty, and the report appears.
        Time.unscaledDeltaTime = 1;
        for (int frame = 0; frame < 19; frame++) Host.Manager.SendMessage("Update");
        Assert.DoesNotContain("estado ", Host.Diag());
        for (int frame = 0; frame < 2; frame++) Host.Manager.SendMessage("Update");
        // OnDestroy is sent after the report to check that it only logs and leaves the patches in
        // place, which the other tests still rely on.
        Host.Manager.SendMessage("OnDestroy");
        var diag = Host.Diag();
        // The report gives, for each hooked method, the hook count and the owners; get_Level shows
        // one hook with an empty owner list.
        Assert.Contains("estado ToggleSelectedCharacter: hooks=2 donos=[pre:com.obberix.followupmod@800]", diag);
        Assert.Contains("estado get_Level: hooks=1 donos=[]", diag);
        Assert.Contains("OnDestroy chamado; patches mantidos", diag);
    }

    [Fact]
    public void Selection_PromotesToGroupAnchorAndQueuesOneLevelUp()
    {
        var world = new World();
        var hero = world.SelectBelowAnchor();
        Assert.True(hero.SelectedForBattle);
        // The selected character ends at level 8 with a level-up count of exactly one, so the
        // whole promotion queues a single level-up rather than one per level gained.
        Assert.Equal(8, hero.Level);
        Assert.Equal(1, world.Roguelike.GetRoguelikeLevelsNeededCount(hero));
    }

    [Fact]
    public void LeftOut_UndoesPromotionAndRepublishesLobby()
    {
        var world = new World();
        var hero = world.SelectBelowAnchor();
        // Clearing the lobby value first lets the final assertion prove that the click republished
        // it, rather than finding a stale value.
        world.Lobby.SetData(CoopLevelPolicy.LobbyKey, "");
        // A second click deselects the promoted character. Its original experience level of 3.5
        // must come back and its queued level-up must be dropped.
        world.Click(hero);
        Assert.False(hero.SelectedForBattle);
        Assert.Equal(3.5f, hero.ExperienceLevel);
        Assert.Empty(world.Roguelike.CharactersWaitingForLevelUp);
        Assert.Equal("8", world.Announced);
    }

    [Fact]
    public void Save_IsSkippedForPromotedCharacterOnly()
    {
        var world = new World();
        var hero = world.SelectBelowAnchor();
        var mate = world.Root.PartyCharactersUnaccepted[0];
        // Both saves are called the same way, but the promoted character's SavedLevel stays 0, so
        // its save body never ran; the teammate saves its 8.
        hero.Save(true);
        mate.Save(true);
        Assert.Equal(0, hero.SavedLevel);
        Assert.Equal(8, mate.SavedLevel);
    }

    [Fact]
    public void HostAnnounce_PublishesPartyMinimum()
    {
        // Starting outside multiplayer keeps the party additions from publishing early. Turning
        // PlayingMultiplayer on then publishes the lowest party level: 4, out of 5 and 4.
        var world = new World(multiplayer: false);
        world.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 5));
        world.Root.PartyCharactersUnaccepted.Add(new Character { ExperienceLevel = 4, Owned = true });
        world.Root.PlayingMultiplayer = true;
        Assert.Equal("4", world.Announced);
    }

    [Fact]
    public void SessionEnd_RestoresLevelsAndLetsNextSessionPromote()
    {
        var world = new World();
        var hero = world.SelectBelowAnchor();
        // Exiting to the main menu puts the promoted character back at its original 3.5.
        world.Net.ExecuteExitToMainMenu();
        Assert.Equal(3.5f, hero.ExperienceLevel);

        var next = new World();
        next.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 8));
        // The character is still selected from the first world, so the flag is cleared by hand.
        // The next click then promotes it to the new anchor's 8, which shows that the exit also
        // forgot its earlier promotion.
        hero.SelectedForBattle = false;
        next.Click(hero);
        Assert.Equal(8, hero.Level);
    }

    [Fact]
    public void LevelUpOrder_IsSkillsItemsAttributesWithBattleOnlyIfPresent()
    {
        var world = new World();
        Assert.Equal(new[] { LevelUpStage.Skills, LevelUpStage.Items, LevelUpStage.Attributes, LevelUpStage.Battle },
            world.Roguelike.LevelUpSequenceOrder);

        var manager = new GameObject("RoguelikeManager");
        var withoutBattle = manager.AddComponent<RoguelikeManager>();
        // A bare manager whose order lacks Battle is sorted on Start into Skills, Items,
        // Attributes, and no Battle stage is added.
        withoutBattle.LevelUpSequenceOrder = new[] { LevelUpStage.Attributes, LevelUpStage.Skills, LevelUpStage.Items };
        manager.SendMessage("Start");
        Assert.Equal(new[] { LevelUpStage.Skills, LevelUpStage.Items, LevelUpStage.Attributes },
            withoutBattle.LevelUpSequenceOrder);
    }

    [Fact]
    public void LevelUpFlow_AppliesSkillThenItemThenAttributes()
    {
        var roguelike = new World().Roguelike;
        var hero = new Character { CharacterName = "Bia", UnspentStatPoints = 2 };
        var skill = new SkillInfo { Name = "Fogo" };
        var item = new Item { Name = "Espada" };
        roguelike.SelectedSkillOption = new SkillOption { SkillInfo = skill };
        roguelike.SelectedItemSlot = new ItemSlot { Item = item };
        roguelike.AddToSkillSelectionQueue(hero, false, 0, -1, false);

        // Each confirm applies the choice for the current stage and advances. With one character
        // queued, the third confirm, at Attributes, empties the queue and closes the level-up
        // info.
        roguelike.ConfirmLevelUpSelection();
        Assert.Equal(new[] { skill }, hero.Skills);
        Assert.Equal(LevelUpStage.Items, roguelike.CurLevelUpStage);
        roguelike.ConfirmLevelUpSelection();
        Assert.Equal(new[] { item }, hero.Items);
        Assert.Equal(LevelUpStage.Attributes, roguelike.CurLevelUpStage);
        Assert.NotNull(roguelike.OpenLevelUpInfo);
        roguelike.ConfirmLevelUpSelection();
        Assert.Empty(roguelike.CharactersWaitingForLevelUp);
        Assert.Null(roguelike.OpenLevelUpInfo);
    }

    [Fact]
    public void TileClick_LogsCharacterRosterAndParty()
    {
        var world = new World();
        var hero = World.Hero("Duda", 6);
        // Adding the character to AllMyCharacters is what makes the log report roster=True; the
        // single network party member gives party=1.
        GameLogic.instance.AllMyCharacters.Add(hero);
        world.Net.PartyCharacters.Add(World.Hero("Ana", 8));
        new CharacterChoiceItem { Character = hero, CharacterChoiceManager = world.Choice }.MouseDown(0);
        Assert.Same(hero, world.Choice.selectedCharacterChoiceItem.Character);
        Assert.Contains("clique tile=Duda/nivel 6 roster=True party=1 jaSel=False", Host.Diag());
    }

    [Fact]
    public void LevelProbe_WritesOnlyTheFirstThreeReads()
    {
        Assert.NotNull(Host.Manager);
        var hero = World.Hero("Bia", 3);
        // All four reads return level 3, but the diagnostic log holds a line for the third read
        // and none for the fourth, so the probe stops logging after three.
        for (int read = 0; read < 4; read++) Assert.Equal(3, hero.Level);
        var diag = Host.Diag();
        Assert.Contains("sonda viva get_Level x3", diag);
        Assert.DoesNotContain("sonda viva get_Level x4", diag);
    }

    [Fact]
    public void Policy_GivesGroupBoundsAndPromotion()
    {
        Assert.Equal(3, CoopLevelPolicy.GroupMinimum(new[] { 3, 7, 5 }));
        Assert.Equal(7, CoopLevelPolicy.GroupMaximum(new[] { 3, 7, 5 }));
        // Promoting level 3 to anchor 8 under a ceiling of 20 grants 8 - 3 = 5 levels and is not
        // held back by the ceiling.
        var decision = CoopLevelPolicy.DecidePromotion(3, 8, 20);
        Assert.True(decision.Promote);
        Assert.Equal(8, decision.TargetLevel);
        Assert.Equal(5, decision.LevelsToGrant);
        Assert.False(decision.CeilingLimited);
    }
}
