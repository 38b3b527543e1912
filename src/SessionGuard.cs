using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FollowUpMod
{
    // Guarda de sessão: o nível promovido vive só na sessão. A marca por
    // personagem guarda o ExperienceLevel original, serve para bloquear o save
    // do personagem promovido e para restaurar o nível original.
    //
    // ConditionalWeakTable: a marca é esquecida junto com o personagem.
    internal static class SessionGuard
    {
        private sealed class Mark
        {
            internal float OriginalExperienceLevel;
        }

        /// <summary>
        /// The table does not keep a character alive, so its mark disappears with it.
        /// </summary>
        private static readonly ConditionalWeakTable<Character, Mark> Marks =
            new ConditionalWeakTable<Character, Mark>();

        // Log de bloqueio sai UMA vez por personagem marcado (evita spam).
        private static readonly HashSet<Character> LoggedBlocks =
            new HashSet<Character>(ReferenceComparer<Character>.Instance);

        /// <summary>
        /// Marking a character again overwrites the stored level. A later restore then returns the
        /// value from the most recent call, not the first one.
        /// </summary>
        internal static void MarkPromoted(Character character, float originalExperienceLevel)
        {
            if (character == null) return;
            Mark mark;
            if (Marks.TryGetValue(character, out mark))
            {
                mark.OriginalExperienceLevel = originalExperienceLevel;
            }
            else
            {
                Marks.Add(character, new Mark { OriginalExperienceLevel = originalExperienceLevel });
            }
        }

        // Barato (sem log).
        internal static bool IsPromoted(Character character)
        {
            // No lock and no log, so this is cheap to call often.
            return character != null && Marks.TryGetValue(character, out _);
        }

        // Avalia e, na 1ª vez por personagem marcado, loga o bloqueio.
        internal static bool ShouldBlockSave(Character character)
        {
            if (!IsPromoted(character)) return false;
            lock (LoggedBlocks)
            {
                // Add returns false once the character is in the set, so there is one log line per
                // character until Forget.
                if (LoggedBlocks.Add(character))
                {
                    FollowUpModPlugin.Log.LogInfo(
                        "FU: save do personagem promovido bloqueado (nivel e recompensas ficam so na sessao)");
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the mark and the log flag. After this the character saves normally, and a later
        /// block logs again.
        /// </summary>
        internal static void Forget(Character character)
        {
            if (character == null) return;
            try
            {
                Marks.Remove(character);
            }
            catch { }
            lock (LoggedBlocks)
            {
                LoggedBlocks.Remove(character);
            }
        }

        // Devolve o nível original do personagem marcado e esquece a marca.
        internal static bool RestoreOne(Character character)
        {
            if (character == null) return false;
            Mark mark;
            if (!Marks.TryGetValue(character, out mark)) return false;
            try
            {
                character.ExperienceLevel = mark.OriginalExperienceLevel;
            }
            catch (System.Exception ex)
            {
                FollowUpModPlugin.Log.LogWarning(
                    "FU: restauracao individual falhou: " + ex.GetType().Name);
                // The mark is kept on failure, so a later restore can try again.
                return false;
            }
            Forget(character);
            return true;
        }

        internal static void RestoreAllAndForget()
        {
            // Keys are copied first because Forget removes entries from Marks inside the loop.
            var characters = new List<Character>();
            foreach (var pair in Marks)
            {
                characters.Add(pair.Key);
            }
            foreach (var character in characters)
            {
                try
                {
                    Mark mark;
                    if (Marks.TryGetValue(character, out mark))
                    {
                        character.ExperienceLevel = mark.OriginalExperienceLevel;
                    }
                }
                catch (System.Exception ex)
                {
                    FollowUpModPlugin.Log.LogWarning(
                        "FU: restauracao falhou: " + ex.GetType().Name);
                }
                // Unlike RestoreOne, the mark is dropped even when the restore failed, so no retry
                // is possible.
                Forget(character);
            }
        }

        // Igualdade por referência, ignorando Equals sobrescrito.
        private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
        {
            internal static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();
            public bool Equals(T x, T y) => ReferenceEquals(x, y);
            /// <summary>
            /// This hash agrees with ReferenceEquals even when Character overrides GetHashCode.
            /// </summary>
            public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

}
