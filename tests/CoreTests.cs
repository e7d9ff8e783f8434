/*
 * Exercises the class bookkeeping through Host: classes handed out on Update, rerolls from a
 * campfire and a chest ticket, a class kept through revival, carrying, name prefixes, a checkpoint
 * flag and effects timed by Time.time. Scouts are staged with Host.Stage, sometimes without a
 * class, and classes are read back with HostClassManager. Host's plugin, ModConfig and Time.time
 * persist from test to test, so tests that change them reset the value or jump the clock ahead.
 */
using System.Collections.Generic;
using System.Linq;
using OverheadNames;
using RollOfTheScout.Config;
using UnityEngine;
using Xunit;
using static RollOfTheScout.Tests.Host;

namespace RollOfTheScout.Tests
{
    public class CoreTests
    {
        [Fact]
        public void UpdateGivesClassesAndCampfireRerolls()
        {
            // Staging with null ids assigns no class. One Tick, which sends Update to the plugin's
            // object, is expected to give each scout one of the known ids.
            Character[] s = Stage(null, null, null);
            Tick();
            Assert.All(s, c => Assert.Contains(ClassOf(c), HostClassManager.ClassIds));
            var seen = new HashSet<string>();
            // The test only asks for more than one distinct class over 20 campfire lights, so it
            // does not need every single reroll to change the class.
            for (int i = 0; i < 20; i++)
            {
                new GameObject("Campfire").AddComponent<Campfire>().Light_Rpc();
                seen.Add(ClassOf(s[0]));
            }
            Assert.True(seen.Count > 1);
        }

        [Fact]
        public void ChestTicketRerollsTheEater()
        {
            Character eater = Stage("刺客")[0];
            var chest = new GameObject("RespawnChest").AddComponent<RespawnChest>();
            // The stub spawns one Marshmallow per spot, two here, so the third item is the 转职券
            // that eating is expected to swap for a class other than 刺客.
            chest.SpawnItems(new List<Transform> { new Transform(), new Transform() });
            Assert.Equal(3, chest.spawnedItems.Count);
            chest.spawnedItems.Single(i => i.name == "转职券").Consume(eater.Actor);
            Assert.Contains(ClassOf(eater), HostClassManager.ClassIds.Where(id => id != "刺客"));
        }

        [Fact]
        public void RevivedAstronautKeepsClassAndStamina()
        {
            Character a = Stage("太空人")[0];
            // The stub's revive with true clears statuses and zeroes extraStamina. The 太空人 is
            // expected to keep its class and still hold NasaExtraStamina afterwards.
            a.dead = true;
            a.ReviveCharacter(true);
            Assert.Equal("太空人", ClassOf(a));
            Assert.Equal(ModConfig.Astronaut.NasaExtraStamina.Value, a.extraStamina);
        }

        [Fact]
        public void CarrierLetsGoOfTheDeadOnly()
        {
            Character[] s = Stage("刺客", "刺客");
            var carrying = s[0].GetComponent<CharacterCarrying>();
            carrying.carriedPlayer = s[1];
            // The stub's Update is empty, so letting go of the carried scout only once it is dead
            // comes from the plugin.
            s[0].gameObject.SendMessage("Update");
            Assert.Same(s[1], carrying.carriedPlayer);
            s[1].dead = true;
            s[0].gameObject.SendMessage("Update");
            Assert.Null(carrying.carriedPlayer);
        }

        [Fact]
        public void NamesShowTheClassWhilePrefixIsOn()
        {
            Character c = Stage("法师")[0];
            var names = new GameObject("UIPlayerNames").AddComponent<UIPlayerNames>();
            var tag = new GameObject("NameTag").AddComponent<NameTag>();
            tag.actor = c.Actor;
            foreach (bool on in new[] { true, false })
            {
                // The loop toggles a shared config entry, so the entry is set back to true
                // afterwards for the tests that follow.
                ModConfig.General.NamePrefix.Value = on;
                names.UpdateName(c.Actor);
                tag.SetName(c.characterName);
                Assert.Equal((on ? "[法师] " : "") + c.characterName, names.shown[c.Actor]);
                Assert.Equal(names.shown[c.Actor], tag.text);
            }
            ModConfig.General.NamePrefix.Value = true;
        }

        [Fact]
        public void FlagNearScoutGivesStaminaWithinRadius()
        {
            Character[] s = Stage("童军", "刺客", "刺客");
            // s[0] and s[1] stand at the origin, and s[2] is TeamRadius + 1 away. After two
            // plantings, the second at s[2]'s own spot, only s[0] and s[1] are expected to hold
            // 0.1.
            s[2].transform.position = new Vector3(ModConfig.Scout.TeamRadius.Value + 1f, 0f, 0f);
            var flag = new GameObject("Flag").AddComponent<CheckpointFlag>();
            flag.SetColor(default);
            flag.transform.position = s[2].transform.position;
            flag.SetColor(default);
            Assert.Equal(new[] { 0.1f, 0.1f, 0f }, s.Select(c => c.extraStamina));
        }

        [Fact]
        public void TimedEffectsFireAfterTheirInterval()
        {
            Character[] s = Stage("M", "救火队员", "法师", "榔王", "捣蛋鬼", "刺客");
            s[5].dead = true;
            s[1].GetComponent<CharacterCarrying>().carriedPlayer = s[5];
            // This jumps well past any times left in the shared clock by earlier tests. One tick
            // then lets the timers start from start, and the statuses, items and stamina it
            // produced are wiped so later checks see only new effects.
            float start = Time.time += 10000f;
            Tick();
            foreach (Character c in s) { c.statuses.Clear(); c.player.items.Clear(); c.extraStamina = 0f; }

            // The first check expects no statuses and no items yet, so every interval is assumed
            // to be longer than DutyCooldown − 0.01 seconds. The second check assumes each
            // interval has elapsed by AddictionCheckInterval.
            Time.time = start + ModConfig.Firefighter.DutyCooldown.Value - 0.01f;
            Tick(1f);
            Assert.Equal(1f - ModConfig.M.EnjoyNoStatusDrain.Value, s[0].stamina);
            Assert.Equal(ModConfig.Firefighter.RescueExtraStamina.Value, s[1].extraStamina);
            Assert.All(s, c => Assert.DoesNotContain(c.statuses, p => p.Value > 0f));
            Assert.All(s, c => Assert.Empty(c.player.items));

            Time.time = start + ModConfig.Langwang.AddictionCheckInterval.Value;
            Tick();
            Assert.Equal(ModConfig.Firefighter.DutyPetrify.Value, s[1].GetStatus("Petrified"));
            Assert.Equal(ModConfig.Mage.ScrollSkullCurse.Value, s[0].GetStatus("Curse"));
            Assert.Equal(ModConfig.Mage.SacrificeSelfCurse.Value, s[2].GetStatus("Curse"));
            Assert.Equal(ModConfig.Langwang.AddictionDrowsy.Value, s[3].GetStatus("Drowsy"));
            Assert.Single(s.SelectMany(c => c.player.items), i => i.name == "Candy");
        }
    }
}
