/*
 * Reaches private members of the game's Attack class through Harmony. Two field references read an
 * attack's character and loaded ammo, and a delegate calls its projectile-burst method. All three
 * are resolved once, when the static fields are first initialised. The internal wrappers only
 * forward to them.
 */
using HarmonyLib;
using System;

namespace TrollingFishing
{
    internal static class FishingGameAccess
    {
        private static readonly AccessTools.FieldRef<Attack, Humanoid> Character =
            AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> AmmoItem =
            AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_ammoItem");
        /// <summary>
        /// Bound to the game's method, so each call goes through its Harmony patches.
        /// </summary>
        private static readonly Action<Attack> FireBurst =
            AccessTools.MethodDelegate<Action<Attack>>(AccessTools.Method(typeof(Attack), "FireProjectileBurst"));

        internal static Humanoid AttackCharacter(Attack attack)
        {
            return Character(attack);
        }

        internal static ItemDrop.ItemData AttackAmmo(Attack attack)
        {
            return AmmoItem(attack);
        }

        internal static void FireProjectileBurst(Attack attack)
        {
            FireBurst(attack);
        }
    }
}
