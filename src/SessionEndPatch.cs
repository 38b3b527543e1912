using System;
using HarmonyLib;

namespace FollowUpMod;

/// <summary>
/// Ao sair para o menu principal, repõe o nível vanilla dos personagens promovidos
/// e limpa o registro de promoções.
/// </summary>
[HarmonyPatch(typeof(NetworkingManager), nameof(NetworkingManager.ExecuteExitToMainMenu), new Type[] { })]
internal static class SessionEndPatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        // Runs after the game's exit logic. It restores levels, then empties the promotion record
        // so the next session can promote the same target anew.
        SessionGuard.RestoreAllAndForget();
        PromotionService.Reset();
        FollowUpModPlugin.Log.LogInfo("FU: sessao encerrada; nivel original restaurado");
    }
}
