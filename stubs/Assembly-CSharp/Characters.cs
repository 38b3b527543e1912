// Stand-in for the game's own code (Assembly-CSharp.dll): characters, their skills and items, and
// the character choice screen. Only what FollowUpMod uses, with the state that shows its effect.
// Methods that FollowUpMod patches are NoInlining so that the runtime cannot inline them past the patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class SkillInfo
{
    public string Name;
}

public class Item
{
    public string Name;
}

public class SkillOption
{
    public SkillInfo SkillInfo;
}

public class ItemSlot
{
    public Item Item;
}

public class Character
{
    public string CharacterName;
    public float ExperienceLevel;
    public float MaxLevel;
    public bool SelectedForBattle;
    public bool Owned;
    public int UnspentStatPoints;
    /// <summary>The level last written by Save.</summary>
    public float SavedLevel;
    public List<SkillInfo> Skills = new List<SkillInfo>();
    public List<Item> Items = new List<Item>();

    public int Level
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return (int)ExperienceLevel; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(bool immediate) { SavedLevel = ExperienceLevel; }

    public void AddSkill(SkillInfo skill, bool fromLevelUp) { Skills.Add(skill); }
}

public class CharacterChoiceItem
{
    public Character Character;
    public CharacterChoiceManager CharacterChoiceManager;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MouseDown(int button) { CharacterChoiceManager.selectedCharacterChoiceItem = this; }
}

public class CharacterChoiceManager
{
    public CharacterChoiceItem selectedCharacterChoiceItem;

    /// <summary>Selects or deselects the chosen tile's character for the session's party.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleSelectedCharacter(int playerIndex)
    {
        var character = selectedCharacterChoiceItem.Character;
        var party = NetworkingManager.Instance.NetworkManager.Root.PartyCharactersUnaccepted;
        character.SelectedForBattle = !character.SelectedForBattle;
        if (character.SelectedForBattle) party.Add(character);
        else party.Remove(character);
    }
}
