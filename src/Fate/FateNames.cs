/*
 * Holds display names as compile-time string constants in two static classes, so other code can
 * refer to each name by field instead of repeating the literal text.
 */
namespace OtherverseCards.Sections.Fate
{
    internal static class FateNames
    {
        internal const string Excalibur = "Excalibur";
        internal const string Avalon = "Avalon";
        /// <summary>
        /// Some field names are shortened forms of their values; code that compares or shows text
        /// sees the full value, so renaming a field changes no output.
        /// </summary>
        internal const string Babylon = "Gate of Babylon";
        internal const string Enuma = "Enuma Elish";
        internal const string GaeBolg = "Gae Bolg";
        internal const string RhoAias = "Rho Aias";
        internal const string Trace = "Trace On";
        internal const string Ubw = "Unlimited Blade Works";
        internal const string Seal = "Command Seal";
        internal const string ManaBurst = "Mana Burst";
        internal const string Saber = "Saber Class";
        internal const string Galatine = "Excalibur Galatine";
        internal const string Rider = "Rider Class";
        internal const string Camelot = "Lord Camelot";
        internal const string Barrel = "Sword Barrel";
    }

    internal static class FateNpNames
    {
        internal const string Owner = "Knight of Owner";
        internal const string Caladbolg = "Caladbolg II";
        internal const string Zabaniya = "Zabaniya";
    }
}
