/*
 * Checks that the personalization window blocks gameplay input. An end-to-end run prints the input
 * state before opening, while open, right after closing and 0.3 s later. A unit test steps one 0.2
 * s frame to see the suppression end.
 */
using SelnoVan.ValheimNamekeeper;
using UnityEngine;
using Xunit;

namespace Namekeeper.Tests
{
    [Collection("Stand-in world")] // these share the stand-in engine's statics in this process
    public class InputBlockTests
    {
        private const string Held = "Use True, Attack True, key E True, mouse 0 True, scroll 1, Player.TakeInput True, PlayerController.TakeInput True, camera captures mouse True";
        private const string Blocked = "Use False, Attack False, key E False, mouse 0 False, scroll 0, Player.TakeInput False, PlayerController.TakeInput False, camera captures mouse False";

        [Fact]
        public void GameplayInputIsHeldBackWhileTheWindowIsOpenAndJustAfter()
        {
            string output = new Host().Run("goto SN_Namekeeper_Meadows_01;wait 2;goto NamekeeperMerchant;input;use;input;click ×;input;wait 0.3;input");
            // Splitting on the input command gives the text before the first read plus one piece
            // per read, hence 5.
            string[] reads = output.Split("> input\n");
            Assert.Equal(5, reads.Length);
            Assert.StartsWith(Held + ", cursor Locked hidden", reads[1]);
            Assert.StartsWith(Blocked + ", cursor None visible", reads[2]);
            // Closing puts back the cursor saved on opening, but gameplay still reads nothing for 0.16 s.
            Assert.StartsWith(Blocked + ", cursor Locked hidden", reads[3]);
            Assert.StartsWith(Held + ", cursor Locked hidden", reads[4]);
        }

        [Fact]
        public void ClosingKeepsInputSuppressedForAFewFrames()
        {
            var gui = new NamekeeperGui();
            Assert.False(gui.InputSuppressed);
            gui.Close();
            Assert.False(gui.IsOpen);
            Assert.True(gui.InputSuppressed);
            // 0.2 s is longer than the 0.16 s hold, so suppression ends after this single frame.
            EngineLoop.RunFrame(0.2f);
            Assert.False(gui.InputSuppressed);
        }
    }
}
