/*
 * Builds a snapshot of the cooperative party as one candidate sees it: the other members' levels,
 * an anchor level, the candidate's own level and a reason code. The party is read from the
 * networking root.
 */
using System.Collections.Generic;

namespace FollowUpMod;

/// <summary>
/// Leitura do agregado do grupo a partir do candidato.
/// </summary>
public readonly struct GroupSnapshot
{
    public readonly int[] OtherCharacterLevels;
    public readonly int AnchorLevel;
    public readonly int OwnLevel;
    /// <summary>ok | root_missing | candidate_missing | no_accepted_party.</summary>
    public readonly string Reason;

    public GroupSnapshot(int[] otherCharacterLevels, int anchorLevel, int ownLevel, string reason)
    {
        OtherCharacterLevels = otherCharacterLevels;
        AnchorLevel = anchorLevel;
        OwnLevel = ownLevel;
        Reason = reason;
    }
}

internal static class GroupAnchors
{
    internal static GroupSnapshot Read(Character candidate)
    {
        var root = NetworkingManager.Instance != null && NetworkingManager.Instance.NetworkManager != null
            ? NetworkingManager.Instance.NetworkManager.Root
            : null;
        // Own level is read before the root check, so a root_missing snapshot still carries it.
        int own = candidate != null ? candidate.Level : 0;
        if (root == null) return new GroupSnapshot(new int[0], 0, own, "root_missing");
        if (candidate == null) return new GroupSnapshot(new int[0], 0, 0, "candidate_missing");

        var party = root.PartyCharactersUnaccepted;
        if (party == null || party.Count == 0)
            return new GroupSnapshot(new int[0], 0, own, "no_accepted_party");

        var others = new List<int>(party.Count);
        for (int i = 0; i < party.Count; i++)
        {
            var member = party[i];
            if (member != null && member != candidate) others.Add(member.Level);
        }

        // Anchor is the first member's level unless that member is the candidate. For example,
        // party [candidate 3, A 5, B 7] gives others [5, 7] and anchor 5.
        int anchor = party[0].Level;
        if (party[0] == candidate && others.Count > 0) anchor = others[0];

        // A party holding only the candidate yields no_accepted_party, with the anchor equal to
        // the candidate's own level.
        return new GroupSnapshot(others.ToArray(), anchor, own,
            others.Count == 0 ? "no_accepted_party" : "ok");
    }
}
