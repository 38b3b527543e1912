/*
 * Takes over the roguelike level-up screen. After RoguelikeManager.Start the stage order is
 * replaced by Skills, Items, Attributes, plus Battle only if the game's order had it. Each confirm
 * is intercepted: LevelUpFlow keeps a phase per queued entry, applies the current phase's choice,
 * advances the phase and moves the entry to the back of the queue, so queued characters take
 * turns. The Attributes confirm removes every entry of that character. When Handle returns false
 * the game's own confirm runs, and tile clicks are only logged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace FollowUpMod;

/// <summary>
/// Reordena as etapas de subida de nível para skills, itens e atributos,
/// mantendo a etapa de batalha no fim quando presente.
/// </summary>
[HarmonyPatch(typeof(RoguelikeManager), "Start", new Type[] { })]
internal static class LevelUpOrderPatch
{
    // Estágios do LevelUpStage: Skills 0, Items 1, Attributes 2, Battle 3.
    // A sequência inclui BATTLE quando presente, para não suprimir a etapa nativa ao substituir a sequência.

    [HarmonyPostfix]
    private static void Postfix(RoguelikeManager __instance)
    {
        try
        {
            var original = __instance != null ? __instance.LevelUpSequenceOrder : null;
            string before = original == null || original.Length == 0 ? "null" : string.Join(">", original);
            if (__instance == null) return;

            bool hadBattle = false;
            if (original != null)
            {
                foreach (var stage in original)
                {
                    if (stage == LevelUpStage.Battle) hadBattle = true;
                }
            }

            var ordered = new List<LevelUpStage>
            {
                LevelUpStage.Skills,
                LevelUpStage.Items,
                LevelUpStage.Attributes
            };
            // The original order is discarded. For example, Battle>Skills becomes
            // Skills>Items>Attributes>Battle, and Items>Skills becomes Skills>Items>Attributes.
            if (hadBattle) ordered.Add(LevelUpStage.Battle);

            __instance.LevelUpSequenceOrder = ordered.ToArray();

            Diag.Write("ordem de subida: " + before + " -> " +
                string.Join(">", __instance.LevelUpSequenceOrder));
            FollowUpModPlugin.Log.LogInfo("FU: ordem das etapas de nivel " + before +
                " -> " + string.Join(">", __instance.LevelUpSequenceOrder));
        }
        catch (Exception e)
        {
            Diag.Write("ordem de subida falhou: " + e.GetType().Name);
        }
    }
}

/// <summary>
/// Condução do fluxo da fila de subida: textos já na ordem de jogo (skill, item, status).
/// </summary>
[HarmonyPatch(typeof(RoguelikeManager), nameof(RoguelikeManager.ConfirmLevelUpSelection), new Type[] { })]
internal static class LevelUpFlowPatch
{
    [HarmonyPrefix]
    private static bool Prefix(RoguelikeManager __instance)
    {
        // Returning false from a Harmony prefix skips the original confirm, so the original runs
        // only when Handle did not take the entry.
        return !LevelUpFlow.Handle(__instance);
    }
}

[HarmonyPatch(typeof(CharacterChoiceItem), "MouseDown", new[] { typeof(int) })]
internal static class TileClickPatch
{
    [HarmonyPostfix]
    private static void Postfix(CharacterChoiceItem __instance)
    {
        try
        {
            var c = __instance != null ? __instance.Character : null;
            // A click with no character counts as in the roster, and party is -1 when no
            // NetworkingManager exists.
            bool inRoster = c == null
                || (GameLogic.instance != null && GameLogic.instance.AllMyCharacters.Contains(c));
            int party = NetworkingManager.Instance != null
                ? NetworkingManager.Instance.PartyCharacters.Count : -1;
            string line = "clique tile=" + (c == null ? "null" : c.CharacterName + "/nivel " + c.Level) +
                " roster=" + inRoster + " party=" + party +
                " jaSel=" + (c != null && c.SelectedForBattle);
            Diag.Write(line);
            FollowUpModPlugin.Log.LogInfo("FU: " + line);
        }
        catch (Exception e)
        {
            Diag.Write("clique ilegivel: " + e.GetType().Name);
        }
    }
}

internal static class LevelUpFlow
{
    // CharacterLevelUpInfo pode ser igual por conteúdo em subidas de mesmo personagem/nível/tipo;
    // a ConditionalWeakTable associa o estado por referência e desaparece com a entrada.
    private enum Fase { Skills, Items, Attributes }

    private sealed class Estado { internal Fase Fase; }

    /// <summary>
    /// Keyed by entry reference. An entry with no state gets a new Estado whose phase is Skills,
    /// the enum's zero value.
    /// </summary>
    private static readonly ConditionalWeakTable<CharacterLevelUpInfo, Estado> Estados =
        new ConditionalWeakTable<CharacterLevelUpInfo, Estado>();

    internal static bool Handle(RoguelikeManager manager)
    {
        if (manager == null) return false;
        var fila = manager.CharactersWaitingForLevelUp;
        // An empty queue, a missing character or a reroll entry leaves the confirm to the game.
        if (fila == null || fila.Count == 0) return false;

        var info = fila[0];
        if (info == null || info.Character == null) return false;
        if (info.IsReroll) return false;

        try
        {
            var estado = Estados.GetOrCreateValue(info);
            Diag.Write("nivel: confirmar fase=" + estado.Fase + " personagem=" + info.Character.CharacterName +
                " fila=" + fila.Count);

            switch (estado.Fase)
            {
                case Fase.Skills:
                    if (manager.SelectedSkillOption != null)
                    {
                        // The skill is added only when one is selected, but the phase advances
                        // either way, so confirming with nothing chosen skips the skill.
                        info.Character.AddSkill(manager.SelectedSkillOption.SkillInfo, true);
                    }
                    estado.Fase = Fase.Items;
                    // For example, queue [A, B] after A's skill becomes [B, A] and B opens at its
                    // own phase; a lone [A] reopens at Items.
                    Rotacionar(fila, info);
                    Reabrir(manager, fila);
                    return true;

                case Fase.Items:
                    if (manager.SelectedItemSlot != null)
                    {
                        GameLogic.instance.GiveItem(manager.SelectedItemSlot.Item,
                            info.Character, true, false, true);
                    }
                    estado.Fase = Fase.Attributes;
                    Rotacionar(fila, info);
                    Reabrir(manager, fila);
                    return true;

                default:
                    // Atributos: remove todas as entradas do mesmo personagem (inclusive
                    // subidas aninhadas por XP) e segue a fila.
                    int removidas = 0;
                    // Iterating backwards keeps RemoveAt from shifting entries not yet visited.
                    for (int i = fila.Count - 1; i >= 0; i--)
                    {
                        var candidato = fila[i];
                        if (candidato != null && candidato.Character == info.Character)
                        {
                            fila.RemoveAt(i);
                            removidas++;
                        }
                    }
                    Diag.Write("nivel: atributos encerrados; entradas removidas=" +
                        removidas + " restantes=" + fila.Count);

                    // The next entry opens at its stored phase; an empty queue closes the window.
                    if (fila.Count > 0) Abrir(manager, fila[0]);
                    else manager.Close();
                    return true;
            }
        }
        catch (Exception e)
        {
            Diag.Write("fluxo de nivel falhou: " + e.GetType().Name + ": " + e.Message);
            // After a failure the game's own confirm runs on the same entry.
            return false;
        }
    }

    private static void Rotacionar(List<CharacterLevelUpInfo> fila, CharacterLevelUpInfo info)
    {
        // Moves the entry to the tail so the next one in the queue is shown.
        fila.Remove(info);
        fila.Add(info);
    }

    private static void Reabrir(RoguelikeManager manager, List<CharacterLevelUpInfo> fila)
    {
        if (fila.Count == 0)
        {
            manager.Close();
            return;
        }

        var proximo = fila[0];
        // An entry already at Attributes whose character has no unspent stat points is finished
        // without opening a window. The lookup creates Skills state for an entry seen for the
        // first time.
        if (Estados.GetOrCreateValue(proximo).Fase == Fase.Attributes
            && proximo.Character != null && proximo.Character.UnspentStatPoints <= 0)
        {
            Concluir(manager, fila, proximo);
            return;
        }

        Abrir(manager, proximo);
    }

    private static void Concluir(RoguelikeManager manager, List<CharacterLevelUpInfo> fila,
        CharacterLevelUpInfo alvo)
    {
        for (int i = fila.Count - 1; i >= 0; i--)
        {
            var candidato = fila[i];
            // The same reverse removal as the Attributes branch, dropping every entry of the
            // target character.
            if (candidato != null && candidato.Character == alvo.Character) fila.RemoveAt(i);
        }
        if (fila.Count > 0)
        {
            Abrir(manager, fila[0]);
            return;
        }
        manager.Close();
    }

    private static void Abrir(RoguelikeManager manager, CharacterLevelUpInfo info)
    {
        manager.OpenSkillSelectWindow(info, false);
        // The window is opened first and then CurLevelUpStage is set from the entry's stored
        // phase, so a new entry shows Skills.
        manager.CurLevelUpStage = Estagio(Estados.GetOrCreateValue(info).Fase);
    }

    private static LevelUpStage Estagio(Fase fase)
    {
        switch (fase)
        {
            case Fase.Skills: return LevelUpStage.Skills;
            case Fase.Items: return LevelUpStage.Items;
            // Attributes falls to the default case.
            default: return LevelUpStage.Attributes;
        }
    }
}
