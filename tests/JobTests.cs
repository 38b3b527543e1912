using System;
using System.Reflection;
using FollowUpMod;
using HarmonyLib;
using Xunit;

namespace FollowUpMod.Tests;

public class JobTests
{
    [Fact]
    public void Load_PatchesAllEightTargets()
    {
        Assert.NotNull(Host.Manager);
        MethodBase[] targets =
        {
            AccessTools.Method(typeof(CharacterChoiceManager), "ToggleSelectedCharacter"),
            AccessTools.Method(typeof(Character), "Save"),
            AccessTools.Method(typeof(Root), "set_PlayingMultiplayer"),
            AccessTools.Method(typeof(NetworkingManager), "ExecuteExitToMainMenu"),
            AccessTools.Method(typeof(Character), "get_Level"),
            AccessTools.Method(typeof(CharacterChoiceItem), "MouseDown"),
            AccessTools.Method(typeof(RoguelikeManager), "Start"),
            AccessTools.Method(typeof(RoguelikeManager), "ConfirmLevelUpSelection"),
        };
        foreach (var target in targets)
        {
            var info = Harmony.GetPatchInfo(target);
            Assert.Contains(FollowUpModPlugin.Guid, info.Owners);
        }
        Assert.Equal(8, Host.LoadOutput.Split("FU: patch aplicado").Length - 1);
        Assert.Contains("ativo: 8/8 patches; metodos patcheados=8", Host.LoadOutput);
        Assert.Contains("Awake 0.1.0 obj=BepInEx_Manager", Host.Diag());
        Assert.Contains("Assembly-CSharp carregado x1", Host.Diag());
    }
}
