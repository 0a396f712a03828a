// Does the mod loader's and the game's part, and no more: loads the plug-in, casts from a
// fishing rod, and has every line come in without a catch.
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TrollingFishing.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Contains("--path-of-valheiman"))
            {
                // The other plug-in loads before this one, as the loader would load it.
                Load(typeof(PassiveTree.PathOfValheimanPlugin));
            }
            Load(typeof(TrollingFishingPlugin));
            Player player = new Player();
            Player.m_localPlayer = player;
            ItemDrop.ItemData bait = Item("Fishing bait", "fishingbait", 10);
            player.GetInventory().AddItem(bait);

            List<FishingFloat> cast = Cast(player, Item("Fishing rod", "fishingbait", 1));
            Console.WriteLine("Floats cast: " + cast.Count);
            PrintBait(player, bait);
            foreach (FishingFloat fishingFloat in cast)
            {
                fishingFloat.ReturnBait();
            }
            Console.WriteLine("Every line came in without a catch.");
            PrintBait(player, bait);
        }

        /// <summary>
        /// Creates the plug-in and sends it Awake, as the loader and Unity do.
        /// </summary>
        public static void Load(Type type)
        {
            BaseUnityPlugin plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
        }

        public static ItemDrop.ItemData Item(string name, string ammoType, int stack)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData { m_dropPrefab = new UnityEngine.GameObject(), m_stack = stack };
            item.m_shared.m_name = name;
            item.m_shared.m_ammoType = ammoType;
            return item;
        }

        /// <summary>
        /// Starts one attack and returns the floats that it set up.
        /// </summary>
        public static List<FishingFloat> Cast(Humanoid character, ItemDrop.ItemData weapon)
        {
            int before = FishingFloat.GetAllInstances().Count;
            new Attack().Start(character, weapon);
            return FishingFloat.GetAllInstances().Skip(before).ToList();
        }

        private static void PrintBait(Humanoid character, ItemDrop.ItemData bait)
        {
            Console.WriteLine(bait.m_shared.m_name + ": " + bait.m_stack + (character.GetInventory().ContainsItem(bait) ? " in the inventory" : ", not in the inventory"));
        }
    }
}
