/*
 * Boots the mod inside BepInEx. Awake keeps the plugin object across scene loads, creates one
 * Harmony instance keyed by Guid and applies eight patches one at a time through the local Manual
 * helper, so a missing or failing target is logged under its label without stopping the rest. It
 * then asks Harmony which methods carry a prefix or postfix owned by Guid, and logs that list
 * beside the success count. Update waits about 20 seconds of unscaled time, then writes a hook
 * report for two watched methods to the diagnostic file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FollowUpMod;

[BepInPlugin(Guid, "FollowUpMod", Version)]
public sealed class FollowUpModPlugin : BaseUnityPlugin
{
    public const string Guid = "com.obberix.followupmod";
    public const string Version = "0.1.0";

    internal static ManualLogSource Log;
    internal static Harmony HarmonyInstance;

    /// <summary>
    /// Seconds accumulated by Update. After a report it is set to -1000, so the next report comes
    /// only after about 1020 more seconds.
    /// </summary>
    private float _relogio;

    private void Awake()
    {
        Log = Logger;
        Diag.Write("Awake " + Version + " obj=" + (gameObject != null ? gameObject.name : "null"));
        // Keeps this GameObject alive when scenes change, and with it Update and the late report.
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
        Diag.ReportAssemblies();
        // The Harmony id must equal Guid, because the ownership count below matches patch owners
        // against Guid.
        HarmonyInstance = new Harmony(Guid);
        int ok = 0;
        var failed = new List<string>();

        // Registro manual de cada patch, com falha registrada por rótulo.
        void Manual(string label, Type target, string methodName, Type[] args, Type patchClass)
        {
            try
            {
                // AccessTools.Method matches the exact parameter types given. A null result is
                // recorded as a missing target instead of throwing.
                var targetMethod = AccessTools.Method(target, methodName, args);
                if (targetMethod == null)
                {
                    failed.Add(label + ":alvo-ausente");
                    Diag.Write("ALVO AUSENTE " + label + " (" + target.Name + "." + methodName + ")");
                    return;
                }
                // Prefix and Postfix are looked up by name on the patch class. An absent one is
                // passed as null, so a class with only a Prefix fills just that slot.
                var pre = AccessTools.Method(patchClass, "Prefix");
                var post = AccessTools.Method(patchClass, "Postfix");
                var result = HarmonyInstance.Patch(targetMethod,
                    prefix: pre == null ? null : new HarmonyMethod(pre),
                    postfix: post == null ? null : new HarmonyMethod(post));
                // Counts only patches whose Patch call returned without an exception.
                ok++;
                Diag.Write("patch " + label + " pre=" + (pre != null) + " post=" + (post != null) +
                    " ret=" + (result == null ? "NULL" : result.Name));
                Log.LogInfo("FU: patch aplicado " + label);
            }
            catch (Exception e)
            {
                // The failure list keeps only the exception type name; the full exception goes to
                // the BepInEx log.
                failed.Add(label + ":" + e.GetType().Name);
                Diag.Write("FALHOU " + label + " " + e.GetType().Name + ": " + e.Message);
                Log.LogError("FU: patch falhou " + label + ": " + e);
            }
        }

        Manual("SelectionGate",
            typeof(CharacterChoiceManager),
            nameof(CharacterChoiceManager.ToggleSelectedCharacter),
            new[] { typeof(int) },
            typeof(SelectionGatePatch));
        Manual("SaveGuard",
            typeof(Character),
            nameof(Character.Save),
            new[] { typeof(bool) },
            typeof(SaveGuardPatch));
        // The setter is named by its method name because a property setter cannot be named with
        // nameof.
        Manual("HostAnnounce",
            typeof(Root),
            "set_PlayingMultiplayer",
            new[] { typeof(bool) },
            typeof(HostAnnouncePatch));
        Manual("SessionEnd",
            typeof(NetworkingManager),
            nameof(NetworkingManager.ExecuteExitToMainMenu),
            Type.EmptyTypes,
            typeof(SessionEndPatch));
        Manual("Sonda",
            typeof(Character),
            "get_Level",
            Type.EmptyTypes,
            typeof(DiagProbePatch));
        Manual("CliqueTile",
            typeof(CharacterChoiceItem),
            "MouseDown",
            new[] { typeof(int) },
            typeof(TileClickPatch));
        Manual("OrdemNivel",
            typeof(RoguelikeManager),
            "Start",
            Type.EmptyTypes,
            typeof(LevelUpOrderPatch));
        Manual("FluxoNivel",
            typeof(RoguelikeManager),
            nameof(RoguelikeManager.ConfirmLevelUpSelection),
            Type.EmptyTypes,
            typeof(LevelUpFlowPatch));

        // Conta pelos métodos realmente patcheados por este owner, nunca por número esperado.
        int contabilizados = 0;
        var metodosDoMod = new List<string>();
        try
        {
            // A method counts when any of its prefixes or postfixes has owner Guid; transpilers
            // and finalizers are not inspected.
            foreach (MethodBase m in HarmonyInstance.GetPatchedMethods())
            {
                var info = Harmony.GetPatchInfo(m);
                if (info == null) continue;
                bool meu = false;
                foreach (var p in info.Prefixes) { if (p.owner == Guid) meu = true; }
                foreach (var p in info.Postfixes) { if (p.owner == Guid) meu = true; }
                if (meu)
                {
                    contabilizados++;
                    metodosDoMod.Add(m.DeclaringType != null
                        ? m.DeclaringType.Name + "." + m.Name : m.Name);
                }
            }
        }
        catch (Exception e) { Log.LogWarning("FU: contagem de patches falhou: " + e.GetType().Name); }
        // The literal 8 is the number of Manual calls above and must change with them. For
        // example, 7/8 with one failure label shows which patch did not apply.
        Log.LogInfo("FollowUpMod " + Version + " ativo: " + ok + "/8 patches; metodos patcheados=" +
            contabilizados + " [" + string.Join(", ", metodosDoMod) + "]" +
            (failed.Count == 0 ? "" : " falhas=" + string.Join(",", failed)));
    }

    private void Start()
    {
        Diag.Write("Start vivo; activeInHierarchy=" + gameObject.activeInHierarchy +
            " obj=" + gameObject.name);
    }

    private void Update()
    {
        // Relatório tardio (~20s): registra os hooks vivos dos métodos vigiados.
        _relogio += Time.unscaledDeltaTime;
        // At 60 frames per second this early return holds for roughly 1200 frames.
        if (_relogio < 20f) return;
        _relogio = -1000f;
        try
        {
            var alvos = new string[] { nameof(CharacterChoiceManager.ToggleSelectedCharacter), "get_Level" };
            foreach (var nome in alvos)
            {
                // ToggleSelectedCharacter is resolved with its int parameter, the same overload
                // that the SelectionGate patch targets.
                var m = nome == "get_Level"
                    ? AccessTools.Method(typeof(Character), "get_Level")
                    : AccessTools.Method(typeof(CharacterChoiceManager),
                        nameof(CharacterChoiceManager.ToggleSelectedCharacter), new[] { typeof(int) });
                if (m == null) { Diag.Write("estado " + nome + ": metodo nulo"); continue; }
                var info = Harmony.GetPatchInfo(m);
                var donos = new List<string>();
                if (info != null)
                {
                    // Only prefix owners are listed, while the hooks count adds prefixes and
                    // postfixes.
                    foreach (var p in info.Prefixes)
                        donos.Add("pre:" + p.owner + "@" + p.priority);
                }
                Diag.Write("estado " + nome + ": hooks=" +
                    (info == null ? 0 : info.Prefixes.Count + info.Postfixes.Count) +
                    " donos=[" + string.Join(" | ", donos) + "]");
            }
        }
        catch (Exception e)
        {
            Diag.Write("estado falhou: " + e.GetType().Name);
        }
    }

    /// <summary>
    /// Destruction only logs; the patches applied in Awake are not removed.
    /// </summary>
    private void OnDestroy() { Diag.Write("OnDestroy chamado; patches mantidos"); }
}
