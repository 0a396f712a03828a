// Stand-in for the Path of Valheiman plug-in, with only what TrollingFishing reads of it. It is no
// copy of that plug-in's build, so its Native Bait code fails TrollingFishing's contract check.
using BepInEx;

namespace PassiveTree
{
    [BepInPlugin("treextr.pathofvalheiman", "Path of Valheiman", "0.0.0")]
    public class PathOfValheimanPlugin : BaseUnityPlugin
    {
    }

    public static class Stat
    {
        public const int NativeBait = 658;
        public const int RefundChance = 561;
        public const int BaitSaveChance = 595;
    }

    public static class Subject
    {
        public const int Bait = 127;
    }

    public sealed class CraftFisher
    {
        /// <summary>
        /// The first method that the contract fingerprints.
        /// </summary>
        public static CraftFisher S { get; } = new CraftFisher();
    }
}

namespace PassiveTree.UI
{
    /// <summary>
    /// Settable, so that the example or a test can open the trash mode or its popup.
    /// </summary>
    public static class TrashMode
    {
        public static bool Active { get; set; }
        public static bool PopupOpen { get; set; }
    }

    public static class LootFilterWindow
    {
        public static bool IsOpen { get; set; }
    }
}
