/*
 * Checks casting through the plug-in. A weapon other than a rod gets the game's own single
 * projectile burst. A rod throws one float per set line until the bait stack runs out. Floats that
 * come back empty restore their bait, and a burst that throws leaves nothing pending for a later
 * bait return.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using TrollingFishing.Example;
using Xunit;

namespace TrollingFishing.Tests
{
    public class FishingTests
    {
        [Fact]
        public void AttackWithAnotherWeaponGetsTheGamesSingleBurstThroughThePatch()
        {
            ItemDrop.ItemData arrows = Program.Item("Arrows", "arrow", 10);
            Player player = TestGame.NewPlayer(arrows, 3);

            // The player is set for 3 lines, yet the bow fires only once, so the 10 arrows drop to
            // 9.
            List<FishingFloat> cast = Program.Cast(player, Program.Item("Bow", "arrow", 1));

            Assert.Contains(TrollingFishingPlugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Attack), "FireProjectileBurst")).Owners);
            Assert.Single(cast);
            Assert.Equal(9, arrows.m_stack);
        }

        [Theory]
        [InlineData(3, 10, 3, 7)]
        [InlineData(3, 2, 2, 0)]
        [InlineData(1, 10, 1, 9)]
        public void FishingRodCastThrowsTheSetLinesEachTakingItsBait(int lines, int stack, int floats, int left)
        {
            ItemDrop.ItemData bait = TestGame.Bait(stack);
            Player player = TestGame.NewPlayer(bait, lines);

            Assert.Equal(floats, TestGame.CastRod(player).Count);
            Assert.Equal(left, bait.m_stack);
        }

        [Theory]
        [InlineData(10)]
        [InlineData(2)]
        public void FloatsThatComeInEmptyGiveTheirBaitBack(int stack)
        {
            ItemDrop.ItemData bait = TestGame.Bait(stack);
            Player player = TestGame.NewPlayer(bait, 3);

            foreach (FishingFloat fishingFloat in TestGame.CastRod(player))
            {
                fishingFloat.ReturnBait();
            }

            Assert.Equal(stack, bait.m_stack);
            // In the stack-of-2 case the stack ran to 0, so the returned bait must be back in the
            // inventory and not only counted.
            Assert.True(player.GetInventory().ContainsItem(bait));
        }

        [Fact]
        public void BurstThatThrowsLeavesNoBaitReturnSourceOpen()
        {
            ItemDrop.ItemData bait = TestGame.Bait(10);
            Player player = TestGame.NewPlayer(bait, 3);
            ItemDrop.ItemData broken = new ItemDrop.ItemData { m_shared = null };

            Assert.Throws<NullReferenceException>(() => Program.Cast(player, broken));
            // Returning bait from a float set up outside any cast must leave the stack at 10. This
            // shows the cast that threw left no bait return source open.
            FishingFloat outside = new FishingFloat();
            outside.Setup(player, new UnityEngine.Vector3(), 0f, new HitData(), null, bait);
            outside.ReturnBait();

            Assert.Equal(10, bait.m_stack);
        }
    }
}
