/*
 * Publishes the party's lowest character level into the current lobby's data under
 * CoopLevelPolicy.LobbyKey. This happens when multiplayer is switched on, and on the server
 * whenever the selection gate calls Publish. Publish returns early when there is no lobby or root,
 * multiplayer is off or this is not the server, and it turns any exception into a warning.
 */
using System;
using HarmonyLib;

namespace FollowUpMod;

/// <summary>
/// Publica o âncora único do grupo coop no lobby Steam.
/// Reforço, não cimento: só age em partida coop e anfitrião; seguidor nunca anuncia.
/// </summary>
[HarmonyPatch(typeof(Root), "set_PlayingMultiplayer", new[] { typeof(bool) })]
internal static class HostAnnouncePatch
{
    [HarmonyPostfix]
    private static void Postfix(bool value) { if (value) HostAnnouncer.Publish(); }
}

internal static class HostAnnouncer
{
    internal static void Publish()
    {
        try
        {
            if (SteamManager.instance == null || !SteamManager.instance.CurrentLobby.HasValue)
            {
                FollowUpModPlugin.Log.LogInfo("FU: sem lobby Steam; nada a anunciar");
                return;
            }

            var root = NetworkingManager.Instance != null && NetworkingManager.Instance.NetworkManager != null
                ? NetworkingManager.Instance.NetworkManager.Root
                : null;
            if (root == null || !root.PlayingMultiplayer || !NetworkingManager.Instance.IsServer) return;

            var levels = CollectedLevels(root, out int own);
            // For example, levels [4, 6, 9] publish 4, and an empty party publishes the owned
            // character's level.
            var minimum = levels.Length == 0 ? own : CoopLevelPolicy.GroupMinimum(levels);
            // A non-positive minimum, such as a 0 in the party, falls back to the owned level.
            if (minimum <= 0) minimum = own;

            bool ok = SteamManager.instance.CurrentLobby.Value.SetData(
                CoopLevelPolicy.LobbyKey, minimum.ToString());
            FollowUpModPlugin.Log.LogInfo(string.Format(
                "FU: lobby anunciado min={0} ok={1} membros={2}", minimum, ok, levels.Length));
        }
        catch (Exception e)
        {
            FollowUpModPlugin.Log.LogWarning("FU: anuncio falhou: " + e.GetType().Name + ": " + e.Message);
        }
    }

    internal static int[] CollectedLevels(Root root, out int ownLevel)
    {
        var party = root.PartyCharactersUnaccepted;
        ownLevel = 0;
        if (party == null) return new int[0];
        var levels = new int[party.Count];

        for (int i = 0; i < party.Count; i++)
        {
            levels[i] = party[i].Level;
            // When several members are Owned the last one wins; with none, ownLevel stays 0.
            if (party[i].Owned) ownLevel = levels[i];
        }
        return levels;
    }
}
