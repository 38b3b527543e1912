// Stand-in for the game's own code (Assembly-CSharp.dll): the game and network session singletons,
// the Steam manager and the game logic. Only what FollowUpMod uses, with the state that shows its effect.
// Methods that FollowUpMod patches are NoInlining so that the runtime cannot inline them past the patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Burst2Flame.Observable;
using Steamworks.Data;

namespace Burst2Flame
{
    public class Game
    {
        public static Game Instance;
        public bool RoguelikeModeActive;
    }
}

namespace Burst2Flame.Observable
{
    public class Observer<T>
    {
        public T Root;
    }
}

public class Root
{
    public bool PlayingMultiplayer { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public List<Character> PartyCharactersUnaccepted = new List<Character>();
}

public class NetworkingManager
{
    public static NetworkingManager Instance;
    public Observer<Root> NetworkManager;
    public bool IsServer;
    public List<Character> PartyCharacters = new List<Character>();

    /// <summary>Leaves the multiplayer session.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExecuteExitToMainMenu() { NetworkManager.Root.PlayingMultiplayer = false; }
}

public class SteamManager
{
    public static SteamManager instance;
    public Lobby? CurrentLobby;
}

public class GameLogic
{
    public static GameLogic instance;
    public List<Character> AllMyCharacters = new List<Character>();

    public void GiveItem(Item item, Character character, bool fromLevelUp, bool notify, bool save)
    {
        character.Items.Add(item);
    }
}
