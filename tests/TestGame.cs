using System.Collections.Generic;
using TrollingFishing.Example;
using Xunit;

// The plug-in, the game stand-ins and the loader's registry are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrollingFishing.Tests
{
    /// <summary>
    /// The plug-in loaded once, as the example loads it, and a new local player for each cast.
    /// </summary>
    internal static class TestGame
    {
        static TestGame()
        {
            Program.Load(typeof(TrollingFishingPlugin));
        }

        internal static Player NewPlayer(ItemDrop.ItemData bait, int lines)
        {
            TrollingFishingPlugin.FishingLines.Value = lines;
            Player player = new Player();
            Player.m_localPlayer = player;
            player.GetInventory().AddItem(bait);
            return player;
        }

        internal static ItemDrop.ItemData Bait(int stack)
        {
            return Program.Item("Fishing bait", "fishingbait", stack);
        }

        internal static ItemDrop.ItemData Rod()
        {
            return Program.Item("Fishing rod", "fishingbait", 1);
        }

        internal static List<FishingFloat> CastRod(Player player)
        {
            return Program.Cast(player, Rod());
        }
    }
}
