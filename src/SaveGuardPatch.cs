using HarmonyLib;

namespace FollowUpMod;

/// <summary>Impede que o personagem promovido seja salvo com o nível promovido.</summary>
[HarmonyPatch(typeof(Character), nameof(Character.Save), new[] { typeof(bool) })]
internal static class SaveGuardPatch
{
    [HarmonyPrefix]
    private static bool Prefix(Character __instance) { return !SessionGuard.ShouldBlockSave(__instance); }
}
