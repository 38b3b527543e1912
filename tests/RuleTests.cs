/*
 * Pins the edge cases underneath the plug-in's jobs. These are each condition of the selection
 * gate and the level ceiling, which party member acts as anchor, promotion that takes effect only
 * once, and which side publishes to the lobby. They also cover how level-up stages rotate across
 * several queued characters and the arithmetic limits of CoopLevelPolicy. Each test builds its own
 * World, while diagnostic text comes from the shared Host log.
 */
using Xunit;

namespace FollowUpMod.Tests;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void SelectionGate_LeavesLevelUnlessEveryConditionHolds_AndStopsAtMaxLevel()
    {
        // Clicks the character and requires that its level stay at 3 and that nothing be queued
        // for level-up.
        void AssertUnchanged(World world, Character hero)
        {
            world.Click(hero);
            Assert.Equal(3, hero.Level);
            Assert.Empty(world.Roguelike.CharactersWaitingForLevelUp);
        }
        // Adds a level-8 party member for the clicked character to follow.
        World WithAnchor(World world)
        {
            world.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 8));
            return world;
        }
        // Promotion is blocked in turn by no multiplayer, no roguelike mode, an already selected
        // character, and, last, a party with no anchor.
        AssertUnchanged(WithAnchor(new World(multiplayer: false)), World.Hero("Bia", 3));
        AssertUnchanged(WithAnchor(new World(roguelike: false)), World.Hero("Bia", 3));
        AssertUnchanged(WithAnchor(new World()), new Character { CharacterName = "Zeca", ExperienceLevel = 3, SelectedForBattle = true });
        // The pre-selected character was never promoted, so deselecting it must not log an undo.
        Assert.DoesNotContain("desfez promocao de Zeca", Host.Diag());
        AssertUnchanged(new World(), World.Hero("Bia", 3));

        var capped = World.Hero("Bia", 3, maxLevel: 6.5f);
        // A maxLevel of 6.5 stops the climb toward the anchor's 8 at level 6.
        WithAnchor(new World()).Click(capped);
        Assert.Equal(6, capped.Level);
    }

    [Fact]
    public void GroupAnchors_CandidateFirstInParty_TakesNextMemberAsAnchor()
    {
        var world = new World();
        var hero = World.Hero("Bia", 3);
        world.Root.PartyCharactersUnaccepted.Add(hero);
        world.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 7));
        // The clicked character is itself first in the party, so the next member, at 7, serves as
        // anchor.
        world.Click(hero);
        Assert.Equal(7, hero.Level);
    }

    [Fact]
    public void PromotionService_AppliesTargetOnce_AndAgainAfterUndo()
    {
        var world = new World();
        var hero = World.Hero("Bia", 3);
        PromotionService.Promote(hero, 6, 3, false);
        // A repeated identical Promote call leaves the level-up count at one, so applying the same
        // target twice queues nothing extra.
        PromotionService.Promote(hero, 6, 3, false);
        Assert.Equal(1, world.Roguelike.GetRoguelikeLevelsNeededCount(hero));

        world.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 8));
        var other = World.Hero("Caio", 3);
        // Select, deselect and select again: the undo clears the promotion, so the third click
        // promotes afresh to 8, still with a single queued level-up.
        world.Click(other);
        world.Click(other);
        world.Click(other);
        Assert.Equal(8, other.Level);
        Assert.Equal(1, world.Roguelike.GetRoguelikeLevelsNeededCount(other));
    }

    [Fact]
    public void HostAnnouncer_ClientPublishesNothing_AndZeroMinimumPublishesOwnLevel()
    {
        var client = new World(multiplayer: false, server: false);
        client.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 5));
        client.Root.PlayingMultiplayer = true;
        // A client that is not the server publishes nothing, so the announced value stays empty.
        Assert.Equal("", client.Announced);

        var host = new World(multiplayer: false);
        host.Root.PartyCharactersUnaccepted.Add(World.Hero("Ana", 0));
        host.Root.PartyCharactersUnaccepted.Add(new Character { ExperienceLevel = 4, Owned = true });
        host.Root.PlayingMultiplayer = true;
        // With the other member at level 0, the published value is the owned character's level of
        // 4.
        Assert.Equal("4", host.Announced);
    }

    [Fact]
    public void LevelUpFlow_RotatesPhasesAcrossQueue()
    {
        var roguelike = new World().Roguelike;
        var a = new Character { CharacterName = "A", UnspentStatPoints = 1 };
        var b = new Character { CharacterName = "B", UnspentStatPoints = 1 };
        roguelike.SelectedSkillOption = new SkillOption { SkillInfo = new SkillInfo() };
        roguelike.AddToSkillSelectionQueue(a, false, 0, -1, false);
        roguelike.AddToSkillSelectionQueue(b, false, 0, -1, false);
        // The first confirm applies A's skill and opens B's. Every character goes through Skills,
        // then all go through Items, then all through Attributes, alternating A and B.
        var expected = new (Character, LevelUpStage)[]
        {
            (b, LevelUpStage.Skills), (a, LevelUpStage.Items), (b, LevelUpStage.Items),
            (a, LevelUpStage.Attributes), (b, LevelUpStage.Attributes),
        };
        foreach (var (character, stage) in expected)
        {
            roguelike.ConfirmLevelUpSelection();
            Assert.Same(character, roguelike.OpenLevelUpInfo.Character);
            Assert.Equal(stage, roguelike.CurLevelUpStage);
        }
        Assert.Single(a.Skills);
        Assert.Single(b.Skills);
        // The sixth confirm finishes B's attributes and closes the level-up info.
        roguelike.ConfirmLevelUpSelection();
        Assert.Null(roguelike.OpenLevelUpInfo);
    }

    [Fact]
    public void LevelUpFlow_RerollAndEmptyQueueGoToGame_AndNoPointsSkipsAttributes()
    {
        var roguelike = new World().Roguelike;
        var hero = new Character { CharacterName = "Bia" };
        roguelike.SelectedSkillOption = new SkillOption { SkillInfo = new SkillInfo() };
        roguelike.AddToSkillSelectionQueue(hero, true, 0, -1, false);
        // Queued with the second argument true, confirming empties the queue and grants no skill.
        roguelike.ConfirmLevelUpSelection();
        Assert.Empty(roguelike.CharactersWaitingForLevelUp);
        Assert.Empty(hero.Skills);

        roguelike.OpenSkillSelectWindow(new CharacterLevelUpInfo(), false);
        // A window opened with a blank info and no queue closes on the next confirm.
        roguelike.ConfirmLevelUpSelection();
        Assert.Null(roguelike.OpenLevelUpInfo);

        roguelike.AddToSkillSelectionQueue(hero, false, 0, -1, false);
        roguelike.ConfirmLevelUpSelection();
        // With no unspent stat points, two confirms cover Skills and Items, and the flow closes
        // without an Attributes stage.
        roguelike.ConfirmLevelUpSelection();
        Assert.Empty(roguelike.CharactersWaitingForLevelUp);
        Assert.Null(roguelike.OpenLevelUpInfo);
    }

    [Fact]
    public void CoopLevelPolicy_EdgeRules()
    {
        // An anchor of 0 never triggers promotion.
        Assert.False(CoopLevelPolicy.DecidePromotion(3, 0, 20).Promote);
        // At the anchor's level there is no promotion, but TargetLevel still reports the anchor's
        // 8.
        var atAnchor = CoopLevelPolicy.DecidePromotion(8, 8, 20);
        Assert.False(atAnchor.Promote);
        Assert.Equal(8, atAnchor.TargetLevel);

        // A ceiling of 6 cuts the target to 6 and the grant to 6 - 3 = 3, flagged as limited. A
        // ceiling of 0 means no cap, giving the full 8 and a grant of 5.
        var capped = CoopLevelPolicy.DecidePromotion(3, 8, 6);
        Assert.Equal((true, 6, 3, true), (capped.Promote, capped.TargetLevel, capped.LevelsToGrant, capped.CeilingLimited));
        var uncapped = CoopLevelPolicy.DecidePromotion(3, 8, 0);
        Assert.Equal((true, 8, 5, false), (uncapped.Promote, uncapped.TargetLevel, uncapped.LevelsToGrant, uncapped.CeilingLimited));

        // Empty or null level lists give 0 for both the group minimum and the group maximum.
        Assert.Equal(0, CoopLevelPolicy.GroupMinimum(new int[0]));
        Assert.Equal(0, CoopLevelPolicy.GroupMinimum(null));
        Assert.Equal(0, CoopLevelPolicy.GroupMaximum(new int[0]));
        Assert.Equal(0, CoopLevelPolicy.GroupMaximum(null));
    }
}
