/*
 * Builds a CoopContext snapshot from the networking root, the game instance and the Steam lobby,
 * only reading them. Each flag is computed separately behind its own null checks.
 */
using Burst2Flame;
using Steamworks.Data;

namespace FollowUpMod
{
    // Leitura defensiva e somente leitura da sessão de rede.
    internal static class Context
    {
        internal static CoopContext Read()
        {
            // Flags start false. If a later lookup throws, the flags already assigned keep their
            // values and the rest stay false.
            bool multiplayer = false;
            bool roguelike = false;
            bool announcesRule = false;
            try
            {
                var root = NetworkingManager.Instance != null &&
                           NetworkingManager.Instance.NetworkManager != null
                    ? NetworkingManager.Instance.NetworkManager.Root
                    : null;
                multiplayer = root != null && root.PlayingMultiplayer;
                roguelike = Game.Instance != null && Game.Instance.RoguelikeModeActive;
                Lobby? lobby = SteamManager.instance == null
                    ? null
                    : SteamManager.instance.CurrentLobby;
                // A missing SteamManager gives a null lobby. The rule counts as announced only
                // when the lobby holds non-empty data under LobbyKey.
                announcesRule = lobby.HasValue &&
                                !string.IsNullOrEmpty(lobby.Value.GetData(CoopLevelPolicy.LobbyKey));
            }
            catch (System.Exception ex)
            {
                FollowUpModPlugin.Log.LogWarning("FU: contexto de rede ilegivel: " + ex.GetType().Name);
            }
            return new CoopContext
            {
                IsMultiplayer = multiplayer,
                IsRoguelike = roguelike,
                HostAnnouncesRule = announcesRule
            };
        }
    }
}
