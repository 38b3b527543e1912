using System;

namespace FollowUpMod;

public struct CoopContext
{
    public bool IsMultiplayer { get; set; }
    public bool IsRoguelike { get; set; }
    public bool HostAnnouncesRule { get; set; }
}

/// <summary>
/// Núcleo puro, sem Unity: decisão de promoção de personagem-a-personagem,
/// agregado mínimo do grupo e chave/valor do anúncio no lobby Steam.
/// Nenhum acesso a estado global: tudo por parâmetro.
/// </summary>
public static class CoopLevelPolicy
{
    public const string LobbyKey = "followup.level";

    /// <summary>Menor nível do grupo cooperativo; 0 para grupo vazio/nulo.</summary>
    public static int GroupMinimum(int[] currentLevels)
    {
        // Null or empty gives 0, which DecidePromotion reads as "no anchor" and never promotes on.
        if (currentLevels == null || currentLevels.Length == 0) return 0;
        int min = int.MaxValue;
        foreach (var level in currentLevels)
        {
            if (level < min) min = level;
        }
        return min;
    }

    public static int GroupMaximum(int[] currentLevels)
    {
        // Same empty rule as GroupMinimum. For {3, 7, 5} this returns 7.
        if (currentLevels == null || currentLevels.Length == 0) return 0;
        int max = int.MinValue;
        foreach (var level in currentLevels)
        {
            if (level > max) max = level;
        }
        return max;
    }

    /// <summary>
    /// Never lowers a level. For example, level 3, anchor 8 and ceiling 6 give target 6, grant 3
    /// and CeilingLimited true.
    /// </summary>
    public static PromotionDecision DecidePromotion(int characterLevel, int anchorLevel, int gameCeiling)
    {
        if (anchorLevel <= 0)
            return new PromotionDecision(false, characterLevel, 0, false);
        if (characterLevel >= anchorLevel)
            return new PromotionDecision(false, characterLevel, 0, false);

        // A zero or negative gameCeiling means no cap, so the anchor itself is the ceiling.
        int ceiling = gameCeiling > 0 ? gameCeiling : anchorLevel;
        int target = Math.Min(anchorLevel, ceiling);
        int grant = target > characterLevel ? target - characterLevel : 0;
        // The grant can be 0 while CeilingLimited is true. For example, level 6, anchor 8 and
        // ceiling 5 give target 5, no promotion and a flag of true.
        return new PromotionDecision(grant > 0, target, grant, anchorLevel > ceiling);
    }
}
