namespace FollowUpMod;

/// <summary>Decisão de promoção de nível com motivo auditável.</summary>
public readonly struct PromotionDecision
{
    /// <summary>
    /// As built by CoopLevelPolicy.DecidePromotion, Promote is true exactly when LevelsToGrant is
    /// positive, and TargetLevel is the character's own level when no promotion happens.
    /// </summary>
    public readonly bool Promote;
    public readonly int TargetLevel;
    public readonly int LevelsToGrant;
    /// <summary>True quando o âncora excedeu o teto e foi recortado.</summary>
    public readonly bool CeilingLimited;

    public PromotionDecision(bool promote, int targetLevel, int levelsToGrant, bool ceilingLimited)
    {
        Promote = promote;
        TargetLevel = targetLevel;
        LevelsToGrant = levelsToGrant;
        CeilingLimited = ceilingLimited;
    }
}
