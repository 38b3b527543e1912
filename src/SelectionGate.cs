/*
 * Takes the character picked in the choice manager and checks the session through Context.Read,
 * then the group through GroupAnchors.Read, before asking CoopLevelPolicy.DecidePromotion whether
 * to call PromotionService.Promote. Each check can end the gate early without touching the
 * candidate. Any exception from these steps is caught and logged, so the selection continues on
 * its normal path.
 */
namespace FollowUpMod
{
    // Gate da seleção de personagem: em sessão cooperativa roguelike, promove o
    // candidato até a âncora de nível do grupo, respeitando o teto do personagem.
    internal static class SelectionGate
    {
        internal static void Prepare(CharacterChoiceManager manager)
        {
            Diag.Write("prefix entrou");
            try
            {
                // A null manager or a null selected item both yield a null candidate, which makes
                // the gate return below.
                var candidate = manager != null && manager.selectedCharacterChoiceItem != null
                    ? manager.selectedCharacterChoiceItem.Character
                    : null;
                Diag.Write("prefix entrou candidato=" + (candidate == null ? "null"
                    : candidate.CharacterName + "/nivel " + candidate.Level));
                FollowUpModPlugin.Log.LogInfo("FU: prefix entrou candidato=" +
                    (candidate == null ? "null"
                        : candidate.CharacterName + "/nivel " + candidate.Level + "/selecionado " +
                          candidate.SelectedForBattle));

                if (candidate == null)
                {
                    return; // não há candidato determinável: nada a adequar
                }
                // A candidate already marked SelectedForBattle is left as is, so the gate does
                // nothing more for it.
                if (candidate.SelectedForBattle)
                {
                    FollowUpModPlugin.Log.LogInfo("FU: candidato ja selecionado; nada a fazer");
                    return; // já selecionado: nada a fazer
                }

                var ctx = Context.Read();
                Diag.Write("contexto mp=" + ctx.IsMultiplayer + " rog=" + ctx.IsRoguelike +
                           " regra=" + ctx.HostAnnouncesRule);
                // Checks run in this order: multiplayer, then roguelike, then host rule. The first
                // two stop the gate when false, while a missing host rule only logs and lets the
                // gate continue.
                if (!ctx.IsMultiplayer)
                {
                    FollowUpModPlugin.Log.LogInfo("FU: inerte (not_multiplayer)");
                    return;
                }
                if (!ctx.IsRoguelike)
                {
                    // Fora do roguelike: não mexe.
                    FollowUpModPlugin.Log.LogInfo("FU: inerte (not_roguelike)");
                    return;
                }
                if (!ctx.HostAnnouncesRule)
                {
                    // Host sem regra anunciada: adequa localmente e segue.
                    Diag.Write("host sem regra: modo cliente");
                    FollowUpModPlugin.Log.LogInfo("FU: host sem regra (followup.level); " +
                                                  "modo cliente (adequa localmente)");
                }

                var snapshot = GroupAnchors.Read(candidate);
                Diag.Write("snapshot ancora=" + snapshot.AnchorLevel + " motivo=" + snapshot.Reason);
                // An anchor of zero or below means no usable group level, and snapshot.Reason
                // records why in the log.
                if (snapshot.AnchorLevel <= 0)
                {
                    FollowUpModPlugin.Log.LogInfo("FU: sem ancora de grupo (" + snapshot.Reason +
                                                  "); nada a adequar");
                    return; // sem ancora real: caminho vanilla
                }

                // MaxLevel is truncated to int to serve as the ceiling. DecidePromotion takes the
                // current level, the anchor and this ceiling and returns the target level, the
                // levels to grant and the CeilingLimited flag.
                int ceiling = (int)candidate.MaxLevel;
                var decision = CoopLevelPolicy.DecidePromotion(
                    candidate.Level, snapshot.AnchorLevel, ceiling);
                // GroupMinimum over the other characters' levels is computed only for this log
                // line and does not feed the decision.
                FollowUpModPlugin.Log.LogInfo("FU: gate nivel=" + candidate.Level +
                    " ancora=" + snapshot.AnchorLevel +
                    " minimo=" + CoopLevelPolicy.GroupMinimum(snapshot.OtherCharacterLevels) +
                    " promove=" + decision.Promote +
                    " delta=" + decision.LevelsToGrant +
                    (decision.CeilingLimited ? " ceiling_limited" : ""));
                if (decision.Promote)
                {
                    PromotionService.Promote(candidate, decision.TargetLevel,
                        decision.LevelsToGrant, decision.CeilingLimited);
                }
            }
            catch (System.Exception ex)
            {
                // Falha local perde o gate, jamais o jogo.
                Diag.Write("EXCECAO no gate: " + ex.GetType().Name + ": " + ex.Message +
                           " | " + ex.StackTrace);
                // Errors from any earlier step end up here. The exception type and message are
                // logged and only this gate is skipped.
                FollowUpModPlugin.Log.LogWarning("FU: gate indisponivel, vanilla: " +
                                                 ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
