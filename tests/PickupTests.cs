/*
 * Stages two characters per test, one of the class under test and one of a fixed other class, and
 * runs items through the shared Host helpers. Asserts compare both characters side by side, so
 * each expected array lists the class character first. Pick's boolean result is treated as whether
 * the item was taken.
 */
using System.Linq;
using RollOfTheScout.Config;
using UnityEngine;
using Xunit;
using static RollOfTheScout.Tests.Host;

namespace RollOfTheScout.Tests
{
    // s[0] has the class, s[1] is of another class
    public class PickupTests
    {
        /// <summary>
        /// Every staged character gets the same items in order and Pick's result is ignored, so
        /// later asserts compare them after identical pickups.
        /// </summary>
        private static Character[] EachPicks(string id, params string[] items)
        {
            Character[] s = Stage(id, "炮手");
            foreach (Character c in s) { foreach (string item in items) { Pick(c, NewItem(item)); } }
            return s;
        }

        [Fact]
        public void AssassinHoldsTwoItemsAtMost()
        {
            // Both characters already hold two items, so only the class character refuses the
            // third.
            Character[] s = EachPicks("刺客", "Rope", "Rope");
            Assert.False(Pick(s[0], NewItem("Rope")));
            Assert.True(Pick(s[1], NewItem("Rope")));
        }

        [Fact]
        public void SavageIsPoisonedByBooks()
        {
            Character[] s = EachPicks("野人", "Book", "Rope");
            // Only the first item is a book, so the class character ends at 0.1 poison and the
            // other stays at zero.
            Assert.Equal(new[] { 0.1f, 0f }, s.Select(c => c.GetStatus("Poison")));
        }

        [Fact]
        public void NecromancerHealsOnBonesAndTurnsLunchboxes()
        {
            Character[] s = Stage("死灵法师", "炮手");
            // From 0.5 injury the bone brings the class character to 0.4, and only its lunchbox in
            // slot 1 becomes BookOfBones.
            foreach (Character c in s) { c.AddStatus("Injury", 0.5f); Pick(c, NewItem("Bone")); Pick(c, NewItem("PandorasLunchbox")); }
            Assert.Equal(new[] { 0.4f, 0.5f }, s.Select(c => c.GetStatus("Injury")));
            Assert.Equal(new[] { "BookOfBones", "PandorasLunchbox" }, s.Select(c => c.player.items[1].name));
        }

        [Fact]
        public void PandoraGetsARandomAffliction()
        {
            Character[] s = EachPicks("潘多拉", "Rope");
            // Any of the four statuses may be the one chosen, so their sum is asserted, which is
            // 0.05 whichever it is.
            Assert.Equal(new[] { 0.05f, 0f }, s.Select(c => new[] { "Poison", "Curse", "Drowsy", "Hunger" }.Sum(c.GetStatus)));
        }

        [Fact]
        public void SaintRefusesUsedItems()
        {
            Character[] s = Stage("圣人", "炮手");
            // This class refuses an item made with a second argument of 0, while the other class
            // accepts one.
            Assert.False(Pick(s[0], NewItem("Rope", 0)));
            Assert.True(Pick(s[0], NewItem("Rope")));
            Assert.True(Pick(s[1], NewItem("Rope", 0)));
        }

        [Fact]
        public void ChallengerDisdainsHealing()
        {
            Character[] s = Stage("挑战者", "炮手");
            Assert.False(Pick(s[0], NewItem("Bandages")));
            Assert.False(Pick(s[0], NewItem("FirstAidKit")));
            Assert.True(Pick(s[0], NewItem("Rope")));
            Assert.True(Pick(s[1], NewItem("Bandages")));
        }

        [Fact]
        public void QuDecomposesUsedItems()
        {
            Character[] s = Stage("区", "炮手");
            foreach (Character c in s) { c.AddStatus("Hunger", 0.5f); }
            // The refused item still lowers the class character's hunger from 0.5 to 0.4, while
            // the other character takes it and stays at 0.5.
            Assert.False(Pick(s[0], NewItem("Rope", 0)));
            Assert.True(Pick(s[1], NewItem("Rope", 0)));
            Assert.Equal(new[] { 0.4f, 0.5f }, s.Select(c => c.GetStatus("Hunger")));
        }

        [Fact]
        public void AstronautItemsWeighNothing()
        {
            Character[] s = EachPicks("太空人", "Rope");
            Assert.Equal(new[] { 0f, 0.05f }, s.Select(c => c.GetStatus("Weight")));
        }

        [Fact]
        public void ChaosEndermanSwapsPlaces()
        {
            Character[] s = Stage("炮手", "混乱末影人");
            // With s[0] moved to x = 50, the pick by s[1] swaps them, leaving s[0] at 0 and s[1]
            // at 50.
            s[0].transform.position = new Vector3(50f, 0f, 0f);
            Pick(s[0], NewItem("Rope"));
            Pick(s[1], NewItem("Rope"));
            Assert.Equal(new[] { 0f, 50f }, s.Select(c => c.transform.position.x));
        }

        [Fact]
        public void GargoyleAndTricksterTurnWhatTheyPickUp()
        {
            // Each pass stages fresh characters, so the two classes share no state.
            foreach ((string id, string into) in new[] { ("石像鬼", "Stone"), ("捣蛋鬼", "Candy") })
            {
                Character[] s = EachPicks(id, "Rope");
                Assert.Equal(new[] { into, "Rope" }, s.Select(c => c.player.items[0].name));
            }
        }

        [Fact]
        public void AlchemistExchangesAndDrains()
        {
            int n = ModConfig.Alchemist.EnergyDrainEveryN.Value;
            // Stopping at n - 1 picks leaves both characters at stamina 1, and reading n from
            // config keeps the test in step with that setting.
            Character[] s = EachPicks("炼金术士", Enumerable.Repeat("Rope", n - 1).ToArray());
            Assert.Equal(new[] { 1f, 1f }, s.Select(c => c.stamina));
            Pick(s[0], NewItem("Rope"));
            // The nth pick, on s[0] only, takes it to 1.1 and s[1] to 0.9, and gives 0.1 extra
            // stamina per pick, for example 0.5 after five picks.
            Assert.Equal(new[] { 1.1f, 0.9f }, s.Select(c => c.stamina));
            Assert.Equal(new[] { 0.1f * n, 0f }, s.Select(c => c.extraStamina));
            Assert.Equal(ModConfig.Alchemist.EquivalentExchangeNegative.Value * n, s[0].GetStatus("Poison"), 4);
        }

        [Fact]
        public void BandMemberLikesBugles()
        {
            Character[] s = EachPicks("乐队成员", "Bugle", "Rope");
            // Only the bugle counts, so the class character gets 0.1 extra stamina.
            Assert.Equal(new[] { 0.1f, 0f }, s.Select(c => c.extraStamina));
        }
    }
}
