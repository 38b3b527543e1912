using System;
using System.IO;
using HarmonyLib;

namespace FollowUpMod;

/// <summary>
/// Diagnóstico em arquivo (BepInEx.Paths, não caminho achatado), para não
/// ficar no escuro por a saída do jogo nem sempre aparecer.
/// </summary>
[HarmonyPatch(typeof(Character), "get_Level")]
internal static class DiagProbePatch
{
    /// <summary>
    /// This runs on every read of Character.Level. CountProbe writes only the first three, which is
    /// enough to show the patch is live.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix() { Diag.CountProbe(); }
}

internal static class Diag
{
    /// <summary>
    /// The file sits under the BepInEx root, and every run appends to the same file.
    /// </summary>
    internal static readonly string Path = System.IO.Path.Combine(
        BepInEx.Paths.BepInExRootPath, "FollowUpMod.diag.log");

    /// <summary>
    /// Serialises appends so that writers on different threads do not collide on the file.
    /// </summary>
    private static readonly object Gate = new object();
    private static int _probe;

    internal static void ReportAssemblies()
    {
        try
        {
            int csharp = 0;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Counts the loaded copies of the game assembly, which helps spot a duplicate load
                // next to the type patched here.
                if (asm.GetName().Name == "Assembly-CSharp") csharp++;
            }
            Write("Assembly-CSharp carregado x" + csharp +
                  " | typeof(Character).Assembly.Location=" + typeof(Character).Assembly.Location +
                  " | Harmony tipo=" + typeof(Harmony).Assembly.Location);
        }
        catch (Exception e)
        {
            Write("ReportAssemblies falhou: " + e.GetType().Name);
        }
    }

    internal static void CountProbe()
    {
        // The counter keeps rising past 3, so only the first three reads are ever written.
        if (++_probe > 3) return; // o jogo lê Level em toda tela: limita o ruído
        Write("sonda viva get_Level x" + _probe);
    }

    /// <summary>
    /// Swallows every exception, so patches can log here without their own try.
    /// </summary>
    internal static void Write(string message)
    {
        try
        {
            lock (Gate)
            {
                File.AppendAllText(Path,
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
        catch
        {
            // diagnóstico nunca derruba o jogo
        }
    }
}
