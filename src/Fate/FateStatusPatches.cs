using HarmonyLib;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Fate status patches. Invulnerability (Avalon) rejects inbound damage
    /// before it is applied. Curse blocks positive healing.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class FateInvulnerablePatch
    {
        /// <summary>
        /// Runs first so that invulnerable players reject the damage before other prefixes act on
        /// it.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(CharacterData ___data, bool __runOriginal)
        {
            // When an earlier prefix already skipped the original, this keeps it skipped.
            if (!__runOriginal) return false; // a patch upstream rejected it
            return ___data == null || !FateState.IsInvulnerable(___data.player);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "Heal")]
    internal static class FateCursePatch
    {
        private static bool Prefix(CharacterData ___data, float healAmount)
        {
            // Zero or negative heals always pass through, so the Curse only stops real healing.
            if (healAmount <= 0f || ___data == null) return true;
            return !FateState.IsCursed(___data.player);
        }
    }
}
