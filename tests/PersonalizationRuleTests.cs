/*
 * Unit tests for the rule helpers behind personalization. They cover when a draft or reset counts
 * as a change in PersonalizedText, how InventoryTransaction takes payment and undoes it when the
 * change fails, and how DialogueScheduler picks, delays and drops the merchant's lines. Data
 * builds a custom data dictionary from alternating key and value arguments.
 */
using System;
using System.Collections.Generic;
using SelnoVan.ValheimNamekeeper;
using Xunit;
using P = SelnoVan.ValheimNamekeeper.PersonalizedText;

namespace Namekeeper.Tests
{
    public class PersonalizationRuleTests
    {
        private static Dictionary<string, string> Data(params string[] pairs)
        {
            var data = new Dictionary<string, string>();
            // Arguments are read in pairs, and a later duplicate key overwrites the earlier one.
            for (int i = 0; i < pairs.Length; i += 2) data[pairs[i]] = pairs[i + 1];
            return data;
        }

        // Resolve order, ReplaceDescription, ReplaceHoverName and ItemText.Validate are covered in ItemTextTests.
        [Fact]
        public void PersonalizedTextChangesAndExplicitReset()
        {
            var nexus = Data(P.NexusNameKey, "Nex");
            // Without reset, a draft is a change when it differs from the shown text.
            Assert.False(P.Changes(nexus, "Sword", "Nex", false, false));
            Assert.True(P.Changes(nexus, "Sword", "Other", false, false));
            Assert.False(P.Changes(Data(P.DescriptionKey, ""), "Sharp.", "", false, true));
            // A reset is a change only when something custom is shown or stored.
            Assert.True(P.Changes(nexus, "Sword", "", true, false));
            Assert.True(P.Changes(Data(P.NameKey, "Sunfang"), "Sword", "", true, false));
            Assert.False(P.Changes(Data(), "Sword", "", true, false));
            Assert.False(P.Changes(Data(P.ResetNameKey, "1", P.NexusNameKey, "Nex"), "Sword", "", true, false));

            var data = Data(P.DescriptionKey, "Forged.");
            // Because reset is set, the draft is ignored: the stored description is removed and a
            // reset marker of "1" written, so the original shows.
            P.Apply(data, "Sharp.", "ignored", true, true);
            Assert.False(data.ContainsKey(P.DescriptionKey));
            Assert.Equal("1", data[P.ResetDescriptionKey]);
            Assert.Equal("Sharp.", P.Resolve(data, "Sharp.", true));
        }

        private static ItemDrop.ItemData Coins(int stack) =>
            new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_coins", m_maxStackSize = 999 }, m_stack = stack };

        [Fact]
        public void InventoryTransactionPaysStackByStackAndRollsBack()
        {
            var inventory = new Inventory("test", null, 8, 4);
            ItemDrop.ItemData first = Coins(20), sword = new ItemDrop.ItemData(), second = Coins(50);
            inventory.GetAllItems().AddRange(new[] { first, sword, second });
            bool applied = false;
            // The first stack of 20 pays 20 and is removed, and the next stack pays 10, leaving
            // 40; the sword between them is untouched.
            InventoryTransaction.Execute(inventory, sword, 30, () => applied = true);
            Assert.True(applied);
            Assert.Equal(new[] { sword, second }, inventory.GetAllItems());
            Assert.Equal(40, second.m_stack);
            // Only 40 coins remain, so asking for 41 throws.
            Assert.Throws<InvalidOperationException>(() => InventoryTransaction.Execute(inventory, sword, 41, () => { }));

            inventory.GetAllItems().Insert(0, first = Coins(20));
            second.m_stack = 50;
            var data = sword.m_customData = Data(P.NameKey, "Old");
            // The apply step changes the name and then throws. The whole transaction is undone:
            // both coin stacks come back in their order, and the sword keeps its original custom
            // data dictionary with the old value.
            Assert.Throws<InvalidOperationException>(() => InventoryTransaction.Execute(inventory, sword, 30, () =>
            {
                sword.m_customData[P.NameKey] = "New";
                throw new InvalidOperationException("apply failed");
            }));
            Assert.Equal(new[] { first, sword, second }, inventory.GetAllItems());
            Assert.Equal(20, first.m_stack);
            Assert.Equal(50, second.m_stack);
            Assert.Same(data, sword.m_customData);
            Assert.Equal("Old", data[P.NameKey]);
        }

        [Fact]
        public void DialogueSchedulerFollowsPriorities()
        {
            Assert.Equal(0, DialogueLines.Priority(DialogueCue.None));
            Assert.Equal(1, DialogueLines.Priority(DialogueCue.Idle));
            Assert.Equal(2, DialogueLines.Priority(DialogueCue.CancelReset));
            Assert.Equal(3, DialogueLines.Priority(DialogueCue.SuccessName));
            Assert.Equal(3, DialogueLines.Priority(DialogueCue.Failure));
            Assert.Equal(1, DialogueLines.Priority(DialogueCue.Goodbye));

            var s = new DialogueScheduler();
            DialogueCue cue;
            // A higher priority replaces a pending greeting; a lower one cannot replace it back.
            s.Request(DialogueCue.Greeting, 0); s.Request(DialogueCue.SelectItem, 0.1); s.Request(DialogueCue.Idle, 0.2);
            Assert.True(s.TryTake(0.3, out cue)); Assert.Equal(DialogueCue.SelectItem, cue);
            // 5 s between lines, except that an outcome may cut in after 1.5 s.
            s.Request(DialogueCue.NameEdited, 1);
            // NameEdited, requested at 1 s, cannot speak at 2 s because that is within 5 s of the
            // line taken at 0.3 s. By 5.3 s the gap has passed.
            Assert.False(s.TryTake(2, out _));
            Assert.True(s.TryTake(5.3, out cue)); Assert.Equal(DialogueCue.NameEdited, cue);
            s.Request(DialogueCue.SuccessBoth, 6.9);
            // SuccessBoth is an outcome, so it may speak at 6.9 s, 1.6 s after the last line.
            Assert.True(s.TryTake(6.9, out cue)); Assert.Equal(DialogueCue.SuccessBoth, cue);
            // Lower cues are dropped while an outcome speaks; the same cue waits 8 s.
            s.Request(DialogueCue.Idle, 8);
            s.Request(DialogueCue.SuccessBoth, 12);
            // At 12.1 s the Idle from 8 s has been dropped while the outcome spoke. SuccessBoth
            // itself last spoke at 6.9 s, under 8 s earlier.
            Assert.False(s.TryTake(12.1, out _));
            // Goodbye throws away a pending shop reaction.
            s.Request(DialogueCue.SelectItem, 20); s.Request(DialogueCue.Goodbye, 20.1);
            Assert.True(s.TryTake(20.2, out cue)); Assert.Equal(DialogueCue.Goodbye, cue);
            // Requests expire after 8 s; an ambient cue repeats only after 30 s.
            s.Request(DialogueCue.Open, 30);
            // Open, requested at 30 s, has expired by 38.5 s.
            Assert.False(s.TryTake(38.5, out _));
            s.Request(DialogueCue.Goodbye, 40);
            // Goodbye last spoke at 20.2 s, so at 41 s its 30 s repeat gap has not passed; by 51 s
            // it has.
            Assert.False(s.TryTake(41, out _));
            s.Request(DialogueCue.Goodbye, 51);
            Assert.True(s.TryTake(51, out cue)); Assert.Equal(DialogueCue.Goodbye, cue);
        }
    }
}
