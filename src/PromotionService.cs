/*
 * Raises a character to a target level for the session. Promote records the target per character
 * under a lock, saves the vanilla experience level with SessionGuard, overwrites ExperienceLevel
 * and queues one level-up reward entry. ClearPendingLevels and Forget undo the queue and the
 * record for a single character, and Reset empties the record.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FollowUpMod;

/// <summary>
/// Aplica a promoção literal por personagem e enfileira as recompensas de subida.
/// </summary>
internal static class PromotionService
{
    private static readonly object Gate = new object();
    /// <summary>
    /// Keys compare by reference with the runtime hash, so any overridden Equals or GetHashCode on
    /// Character is ignored.
    /// </summary>
    private static readonly Dictionary<Character, int> PromotedForTarget =
        new Dictionary<Character, int>(ReferenceComparer<Character>.Instance);

    private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        internal static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();
        public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
        public int GetHashCode(T obj) { return RuntimeHelpers.GetHashCode(obj); }
    }

    internal static void Promote(Character character, int targetLevel, int levelsToGrant,
        bool ceilingLimited)
    {
        lock (Gate)
        {
            int marked;
            // For example, mark 5 with target 5 returns early, while target 6 overwrites the mark
            // and promotes again.
            if (PromotedForTarget.TryGetValue(character, out marked) && marked == targetLevel)
            {
                FollowUpModPlugin.Log.LogInfo("FU: promocao ja aplicada neste grupo");
                return;
            }
            PromotedForTarget[character] = targetLevel;
        }

        // The vanilla value is handed to SessionGuard before the overwrite so that it can later be
        // restored.
        float vanilla = character.ExperienceLevel;
        SessionGuard.MarkPromoted(character, vanilla);
        character.ExperienceLevel = targetLevel;

        FollowUpModPlugin.Log.LogInfo("FU: promovido nivel " + vanilla + "->" +
            character.ExperienceLevel + " (Level=" + character.Level + ") niveis=" +
            levelsToGrant + (ceilingLimited ? " ceiling_limited" : ""));

        EnqueueRewards(character);
    }

    /// <summary>
    /// Enfileira uma única projeção de recompensas para o valor final do nível.
    /// </summary>
    internal static void EnqueueRewards(Character character)
    {
        var roguelike = RoguelikeManager.ForcedInstance;
        if (roguelike == null)
        {
            FollowUpModPlugin.Log.LogWarning("FU: RoguelikeManager ausente; recompensas nao enfileiradas");
            return;
        }

        // One queue entry is added however many levels were granted.
        roguelike.AddToSkillSelectionQueue(character, false, 0, -1, false);
        FollowUpModPlugin.Log.LogInfo("FU: recompensas enfileiradas; pendentes=" +
            roguelike.GetRoguelikeLevelsNeededCount(character));
    }

    /// <summary>
    /// Remove as entradas de subida de nível que ainda referenciam o personagem
    /// e devolve quantas foram removidas.
    /// </summary>
    internal static int ClearPendingLevels(Character character)
    {
        var roguelike = RoguelikeManager.ForcedInstance;
        if (roguelike == null || character == null) return 0;
        var list = roguelike.CharactersWaitingForLevelUp;
        if (list == null) return 0;
        int before = list.Count;
        // For example, 5 entries with 3 for this character leave 2 and return 3.
        list.RemoveAll(x => x != null && x.Character == character);
        return before - list.Count;
    }

    internal static void Forget(Character character)
    {
        if (character != null) PromotedForTarget.Remove(character);
    }

    /// <summary>
    /// Called at session end so that a later session can promote the same characters again.
    /// </summary>
    internal static void Reset()
    {
        lock (Gate) { PromotedForTarget.Clear(); }
    }
}
