using HarmonyLib;
using System;
using System.Runtime.CompilerServices;

namespace TrollingFishing
{
    internal static class FishingOverrideSystem
    {
        /// <summary>
        /// The attack whose burst sets up floats now; null outside a burst.
        /// </summary>
        private static Attack _setupAttack;
        /// <summary>
        /// Floats are held weakly, so that floats the game has dropped are not kept alive.
        /// </summary>
        private static readonly ConditionalWeakTable<FishingFloat, BaitReturnSource> Sources =
            new ConditionalWeakTable<FishingFloat, BaitReturnSource>();

        /// <summary>
        /// Makes the attack the bait return source of the floats set up until the result is
        /// disposed.
        /// </summary>
        internal static IDisposable BeginAttackBaitReturnSourceSetup(Attack attack)
        {
            SetupScope scope = new SetupScope(_setupAttack);
            _setupAttack = attack;
            return scope;
        }

        [HarmonyPatch(typeof(FishingFloat), "Setup")]
        internal static class FishingFloatSetupPatch
        {
            private static void Postfix(FishingFloat __instance, ItemDrop.ItemData ammo)
            {
                // Native Bait is no real item: it goes back through the other plugin.
                if (_setupAttack == null || ammo == null || PathOfValheimanCompatibility.IsNativeAmmo(_setupAttack, ammo))
                {
                    return;
                }
                Sources.Remove(__instance);
                Sources.Add(__instance, new BaitReturnSource(FishingGameAccess.AttackCharacter(_setupAttack), ammo));
            }
        }

        [HarmonyPatch(typeof(FishingFloat), "ReturnBait")]
        internal static class FishingFloatReturnBaitPatch
        {
            /// <summary>
            /// A float without a source keeps the game's own return.
            /// </summary>
            private static bool Prefix(FishingFloat __instance)
            {
                if (!Sources.TryGetValue(__instance, out BaitReturnSource source))
                {
                    return true;
                }
                Sources.Remove(__instance);
                Inventory inventory = source.Character.GetInventory();
                source.Bait.m_stack++;
                // A stack that the cast emptied has left the inventory; it comes back with one item.
                if (!inventory.ContainsItem(source.Bait))
                {
                    inventory.AddItem(source.Bait);
                }
                return false;
            }
        }

        private sealed class BaitReturnSource
        {
            internal readonly Humanoid Character;
            internal readonly ItemDrop.ItemData Bait;
            internal BaitReturnSource(Humanoid character, ItemDrop.ItemData bait)
            {
                Character = character;
                Bait = bait;
            }
        }

        private sealed class SetupScope : IDisposable
        {
            private readonly Attack _previous;
            internal SetupScope(Attack previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                _setupAttack = _previous;
            }
        }
    }
}
