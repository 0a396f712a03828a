/*
 * Checks the compatibility layer against the Path of Valheiman plug-in. Inventory input is yielded
 * while any one of its trash, popup or loot-filter windows is open. A changed native bait contract
 * makes free-cast checks fail with a single console warning, and a rod cast then throws one line.
 * Without the plug-in nothing is yielded and casts are known not to be free. Each test gets a new
 * player holding 10 bait with 3 lines.
 */
using BepInEx.Bootstrap;
using PassiveTree;
using PassiveTree.UI;
using System;
using System.IO;
using System.Text.RegularExpressions;
using TrollingFishing.Example;
using Xunit;

namespace TrollingFishing.Tests
{
    /// <summary>
    /// Each test starts with the stand-in of the other plug-in loaded, and takes it out after.
    /// </summary>
    public class PathOfValheimanTests : IDisposable
    {
        private readonly ItemDrop.ItemData _bait = TestGame.Bait(10);
        private readonly Player _player;

        public PathOfValheimanTests()
        {
            _player = TestGame.NewPlayer(_bait, 3);
            Program.Load(typeof(PathOfValheimanPlugin));
            PathOfValheimanCompatibility.Reset();
        }

        public void Dispose()
        {
            // Clears the shared static window flags so that an open window cannot carry over into
            // the next test.
            TrashMode.Active = TrashMode.PopupOpen = LootFilterWindow.IsOpen = false;
            Chainloader.PluginInfos.Remove(PathOfValheimanCompatibility.PluginGuid);
            PathOfValheimanCompatibility.Reset();
        }

        [Fact]
        public void InventoryInputIsYieldedWhileAnyOfItsWindowsIsOpen()
        {
            Assert.False(PathOfValheimanCompatibility.ShouldYieldInventoryInput);
            // Each flag is set alone and then cleared again, so any single one of them must be
            // enough to yield input.
            foreach (Action<bool> open in new Action<bool>[] { value => TrashMode.Active = value, value => TrashMode.PopupOpen = value, value => LootFilterWindow.IsOpen = value })
            {
                open(true);
                Assert.True(PathOfValheimanCompatibility.ShouldYieldInventoryInput);
                open(false);
            }
        }

        [Fact]
        public void ChangedNativeContractWarnsOnceAndCastsOneLine()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Console.Out is restored in finally, so a failed assertion cannot leave later output
            // captured.
            try
            {
                Assert.False(PathOfValheimanCompatibility.TryGetFreeCast(_player, TestGame.Rod(), out bool _));
                // The second failed check must not warn again; the pattern count below expects
                // exactly one warning.
                Assert.False(PathOfValheimanCompatibility.TryGetFreeCast(_player, TestGame.Rod(), out bool _));
                Assert.Single(TestGame.CastRod(_player));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Single(Regex.Matches(output.ToString(), "Native Bait integration is unavailable"));
            Assert.Contains("the Native Bait behavior contract changed: PassiveTree.CraftFisher::get_S", output.ToString());
        }

        [Fact]
        public void WithoutThePluginNothingIsYieldedAndCastsAreKnownNotFree()
        {
            // The constructor loaded the plug-in, so it is removed and Reset is called again
            // before the checks.
            Chainloader.PluginInfos.Remove(PathOfValheimanCompatibility.PluginGuid);
            PathOfValheimanCompatibility.Reset();

            Assert.False(PathOfValheimanCompatibility.ShouldYieldInventoryInput);
            Assert.True(PathOfValheimanCompatibility.TryGetFreeCast(_player, TestGame.Rod(), out bool free));
            Assert.False(free);
            Assert.True(PathOfValheimanCompatibility.ValidateNativeBaitPatches());
        }
    }
}
