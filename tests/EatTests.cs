/*
 * Checks what eating does for each class. EachEats stages the scouts, raises each one's Hunger by
 * 0.5 and feeds it one Granola, whose stub Consume takes off 0.1 Hunger. Assertions set the class
 * holder s[0] against scouts of other classes, using literals traced through the stubs or
 * ModConfig values.
 */
using System.Linq;
using RollOfTheScout.Config;
using UnityEngine;
using Xunit;
using static RollOfTheScout.Tests.Host;

namespace RollOfTheScout.Tests
{
    // s[0] has the class, the others are of another class
    public class EatTests
    {
        private static Character[] EachEats(params string[] classes)
        {
            Character[] s = Stage(classes);
            foreach (Character c in s) { c.AddStatus("Hunger", 0.5f); NewItem("Granola").Consume(c.Actor); }
            return s;
        }

        [Fact]
        public void SavageStaysHungryLess()
        {
            Character[] s = EachEats("野人", "炮手");
            // The stub leaves 0.5 − 0.1 = 0.4 Hunger, and the 野人 is expected to lose a further
            // 0.1, down to 0.3.
            Assert.Equal(new[] { 0.3f, 0.4f }, s.Select(c => c.GetStatus("Hunger")));
        }

        [Fact]
        public void MemeMakesOthersDrowsy()
        {
            Character[] s = EachEats("待皓", "炮手", "炮手");
            // The 待皓's meal is expected to give 0.05 Drowsy to each other scout and none to
            // itself.
            Assert.Equal(new[] { 0f, 0.05f, 0.05f }, s.Select(c => c.GetStatus("Drowsy")));
        }

        [Fact]
        public void AstronautFoodPoisons()
        {
            Character[] s = EachEats("太空人", "炮手");
            Assert.Equal(new[] { ModConfig.Astronaut.SpaceFoodPoison.Value, 0f }, s.Select(c => c.GetStatus("Poison")));
        }

        [Fact]
        public void LangwangWhoAteIsNotDrowsy()
        {
            Character[] s = Stage("榔王", "榔王");
            // Both scouts are 榔王. The jump and tick start the check, and after one interval only
            // s[1], which did not eat, is expected to get AddictionDrowsy.
            Time.time += 10000f;
            Tick();
            foreach (Character c in s) { c.statuses.Clear(); }
            NewItem("Granola").Consume(s[0].Actor);
            Time.time += ModConfig.Langwang.AddictionCheckInterval.Value;
            Tick();
            Assert.Equal(new[] { 0f, ModConfig.Langwang.AddictionDrowsy.Value }, s.Select(c => c.GetStatus("Drowsy")));
        }

        [Fact]
        public void ChaosEndermanMarkSendsTheEaterAway()
        {
            Character[] s = Stage("混乱末影人", "炮手", "炮手");
            Item plain = NewItem("Granola"), dropped = NewItem("Granola"), marked = NewItem("Granola");
            // plain is held by s[1]. dropped is picked up by s[0] and then thrown, which the stub
            // takes out of its items. marked stays held by the 混乱末影人.
            Pick(s[1], plain);
            Pick(s[0], dropped);
            dropped.RPC_SetThrownData();
            Pick(s[0], marked);
            // The others stand at z 70 and the eater at the origin. Only the marked item is
            // expected to send the eater to z 70.
            foreach (Character c in s) { c.transform.position = new Vector3(0f, 0f, 70f); }
            s[1].transform.position = default;
            plain.Consume(s[1].Actor);
            dropped.Consume(s[1].Actor);
            Assert.Equal(0f, s[1].transform.position.z);
            marked.Consume(s[1].Actor);
            Assert.Equal(70f, s[1].transform.position.z);
        }

        [Fact]
        public void CandyHurtsAnyEater()
        {
            Character[] s = EachEats("炮手", "刺客");
            // The stub's Consume changes only Hunger, so the 0.05 Injury expected for every class
            // comes from eating Candy.
            foreach (Character c in s) { NewItem("Candy").Consume(c.Actor); }
            Assert.Equal(new[] { 0.05f, 0.05f }, s.Select(c => c.GetStatus("Injury")));
        }
    }
}
