// Stand-in for the game's own code (Assembly-CSharp.dll): the roguelike level-up queue and its
// window. Only what FollowUpMod uses, with the state that shows its effect.
// Methods that FollowUpMod patches are NoInlining so that the runtime cannot inline them past the patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum LevelUpStage { Skills = 0, Items = 1, Attributes = 2, Battle = 3 }

public class CharacterLevelUpInfo
{
    public Character Character;
    public bool IsReroll;
}

public class RoguelikeManager : MonoBehaviour
{
    public static RoguelikeManager ForcedInstance;

    public LevelUpStage[] LevelUpSequenceOrder =
        { LevelUpStage.Attributes, LevelUpStage.Skills, LevelUpStage.Items, LevelUpStage.Battle };
    public List<CharacterLevelUpInfo> CharactersWaitingForLevelUp = new List<CharacterLevelUpInfo>();
    public SkillOption SelectedSkillOption;
    public ItemSlot SelectedItemSlot;
    public LevelUpStage CurLevelUpStage;
    /// <summary>The entry whose window is open; null when the window is closed.</summary>
    public CharacterLevelUpInfo OpenLevelUpInfo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { ForcedInstance = this; }

    public void AddToSkillSelectionQueue(Character character, bool isReroll, int levels, int slot, bool open)
    {
        CharactersWaitingForLevelUp.Add(new CharacterLevelUpInfo { Character = character, IsReroll = isReroll });
    }

    public int GetRoguelikeLevelsNeededCount(Character character)
    {
        return CharactersWaitingForLevelUp.FindAll(x => x.Character == character).Count;
    }

    public void OpenSkillSelectWindow(CharacterLevelUpInfo info, bool reroll)
    {
        OpenLevelUpInfo = info;
        CurLevelUpStage = LevelUpSequenceOrder[0];
    }

    public void Close() { OpenLevelUpInfo = null; }

    /// <summary>The game's own confirmation: ends the first entry, then opens the next or closes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfirmLevelUpSelection()
    {
        if (CharactersWaitingForLevelUp.Count > 0) CharactersWaitingForLevelUp.RemoveAt(0);
        if (CharactersWaitingForLevelUp.Count > 0) OpenSkillSelectWindow(CharactersWaitingForLevelUp[0], false);
        else Close();
    }
}
