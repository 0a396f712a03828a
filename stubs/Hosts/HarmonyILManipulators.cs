// Stand-in for the one member of the mod loader's Harmony build that Lib.Harmony lacks.
using System.Collections.ObjectModel;

namespace HarmonyLib
{
    public static class HarmonyILManipulators
    {
        extension(Patches patches)
        {
            /// <summary>
            /// Always empty: Lib.Harmony applies no IL manipulators.
            /// </summary>
            public ReadOnlyCollection<Patch> ILManipulators => new ReadOnlyCollection<Patch>(new Patch[0]);
        }
    }
}
