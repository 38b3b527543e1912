using System;
using HarmonyLib;

namespace FollowUpMod;

/// <summary>
/// Prepara a troca de seleção de personagem; depois dela desfaz a promoção de quem
/// não ficou selecionado e, no anfitrião, republica o nível do grupo no lobby.
/// </summary>
[HarmonyPatch(typeof(CharacterChoiceManager), nameof(CharacterChoiceManager.ToggleSelectedCharacter), new[] { typeof(int) })]
internal static class SelectionGatePatch
{
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static void Prefix(CharacterChoiceManager __instance) { SelectionGate.Prepare(__instance); }

    [HarmonyPostfix]
    private static void Postfix(CharacterChoiceManager __instance)
    {
        // Caminho de recusa, independente do anúncio do lobby: personagem promovido
        // que não ficou selecionado tem o nível vanilla restaurado.
        try
        {
            var clicked = (__instance != null && __instance.selectedCharacterChoiceItem != null)
                ? __instance.selectedCharacterChoiceItem.Character : null;
            // Undoes only a promoted character the click left unselected; selecting a promoted
            // character keeps the promotion.
            if (clicked != null && !clicked.SelectedForBattle
                && SessionGuard.IsPromoted(clicked))
            {
                int before = clicked.Level;
                // The queue is cleared and the record forgotten only after a successful restore.
                // Forgetting lets a later Promote to the same target apply again.
                if (SessionGuard.RestoreOne(clicked))
                {
                    int cleared = PromotionService.ClearPendingLevels(clicked);
                    PromotionService.Forget(clicked);
                    Diag.Write("fila de niveis limpa de " + clicked.CharacterName + ": " + cleared + " entrada(s)");
                    Diag.Write("desfez promocao de " + clicked.CharacterName + " (" + before + "->" + clicked.Level + ")");
                    FollowUpModPlugin.Log.LogInfo("FU: " + clicked.CharacterName + " nao ficou na party; nivel " +
                        before + "->" + clicked.Level + " desfeito; fila de niveis limpa=" + cleared);
                }
            }
        }
        catch (Exception e) { Diag.Write("pos-gate falhou: " + e.GetType().Name); }

        // Runs even when the undo threw, but only on the server.
        if (NetworkingManager.Instance == null || !NetworkingManager.Instance.IsServer) return;
        HostAnnouncer.Publish();
    }
}
