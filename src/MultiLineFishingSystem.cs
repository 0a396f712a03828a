namespace TrollingFishing
{
    internal static class MultiLineFishingSystem
    {
        /// <summary>
        /// A fishing rod and its bait share this ammo type.
        /// </summary>
        private const string FishingBaitAmmoType = "fishingbait";

        /// <summary>
        /// Set while this class fires the bursts of one cast; they come back through the same patch
        /// and must take the game's single burst.
        /// </summary>
        private static bool _firing;

        /// <summary>
        /// Returns true when the cast was handled here, so that the game's FireProjectileBurst is
        /// skipped; false lets the game cast its single line.
        /// </summary>
        internal static bool TryHandleFireProjectileBurst(Attack attack)
        {
            if (_firing)
            {
                return false;
            }
            Humanoid character = FishingGameAccess.AttackCharacter(attack);
            ItemDrop.ItemData rod = attack.GetWeapon();
            if (character == null || rod?.m_shared?.m_ammoType != FishingBaitAmmoType)
            {
                return false;
            }
            // Asked before any bait is taken, and before the line count is read: the call also
            // initializes the compatibility layer, which IsNativeAmmo relies on later in this cast.
            // An unknown answer, or a free cast whose native patches no longer hold, stops the
            // multi-line cast.
            if (!PathOfValheimanCompatibility.TryGetFreeCast(character, rod, out bool free) ||
                (free && !PathOfValheimanCompatibility.ValidateNativeBaitPatches()))
            {
                return false;
            }
            int lines = TrollingFishingPlugin.FishingLines.Value;
            if (lines < 2)
            {
                return false;
            }
            // Each burst takes its own bait through the game's UseAmmo, so a free cast stays free
            // through the other plugin's UseAmmo patch and too little bait throws fewer lines.
            _firing = true;
            try
            {
                for (int line = 0; line < lines; line++)
                {
                    FishingGameAccess.FireProjectileBurst(attack);
                }
            }
            finally
            {
                _firing = false;
            }
            return true;
        }
    }
}
