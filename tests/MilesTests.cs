/*
 * Covers the 残魂 class and its amulets: pickups limited to amulets, the gem toggle, the gem's
 * healing, jump, clone and feed actions, and the local judge that reports uses through the
 * callbacks given to Configure. Amulets come from Host.HeldAmulet with all four action components.
 * The stubs' actions touch only the holder, a loose spawn or the fed target, so effects that reach
 * other scouts are expected from the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak;
using RollOfTheScout.Config;
using RollOfTheScout.Shared;
using UnityEngine;
using Xunit;
using static RollOfTheScout.Tests.Host;

namespace RollOfTheScout.Tests
{
    // s[0] is the 残魂, the others are of another class
    public class MilesTests
    {
        [Fact]
        public void SealedToAmuletsWhoseGemLiftsTheCurse()
        {
            Character[] s = Stage("残魂", "炮手");
            // The 残魂 is expected to be refused a Rope, while the 炮手 takes one. Of the amulets,
            // only the first one the 残魂 picks up is expected to have its gem switched on.
            Assert.False(Pick(s[0], NewItem("Rope")));
            Assert.True(Pick(s[1], NewItem("Rope")));
            Item[] amulets = { HeldAmulet(null), HeldAmulet(null), HeldAmulet(null) };
            Assert.True(Pick(s[0], amulets[0]));
            Pick(s[0], amulets[1]);
            Pick(s[1], amulets[2]);
            Assert.Equal(new[] { true, false, false }, amulets.Select(a => a.GetComponent<AmuletBase>().gemActive));
            // With 0.5 Curse each, switching gems on is expected to clear the Curse on s[0] only.
            foreach (Character c in s) { c.AddStatus("Curse", 0.5f); }
            amulets[1].GetComponent<AmuletBase>().RPC_GemActiveChanged(true);
            amulets[2].GetComponent<AmuletBase>().RPC_GemActiveChanged(true);
            Assert.Equal(new[] { 0f, 0.5f }, s.Select(c => c.GetStatus("Curse")));
        }

        [Fact]
        public void GemsShareHealingAndJumps()
        {
            Character[] s = Stage("残魂", "炮手", "炮手");
            Item[] amulets = { HeldAmulet(s[0]), HeldAmulet(s[1]) };
            // s[0]'s gem is toggled twice and s[1]'s once, and together these are expected to
            // leave 0.1 extra stamina on s[0] alone.
            amulets[0].GetComponent<AmuletBase>().ToggleGem();
            foreach (Item a in amulets) { a.GetComponent<AmuletBase>().ToggleGem(); }
            Assert.Equal(new[] { 0.1f, 0f, 0f }, s.Select(c => c.extraStamina));
            // Each stub heal takes 0.2 Injury from the holder and each jump adds 5 to its y.
            // s[0]'s actions are also expected to reach every other scout: s[1] goes 0.5 − 0.2 −
            // 0.2 = 0.1 with y 10, s[2] gets 0.3 with y 5, and s[0] does not share in s[1]'s
            // actions.
            foreach (Character c in s) { c.AddStatus("Injury", 0.5f); }
            foreach (Item a in amulets)
            {
                a.GetComponent<Action_HealingGem>().RunAction();
                a.GetComponent<Action_SuperJumpAmulet>().RunAction();
            }
            Assert.Equal(new[] { 0.3f, 0.1f, 0.3f }, s.Select(c => MathF.Round(c.GetStatus("Injury"), 4)));
            Assert.Equal(new[] { 5f, 10f, 5f }, s.Select(c => c.transform.position.y));
        }

        [Fact]
        public void CloneGivesEveryOtherScoutACopy()
        {
            Character[] s = Stage("残魂", "炮手", "炮手");
            foreach (Character c in s.Take(2))
            {
                // The stub only spawns a loose copy. The 残魂's shot is expected to give each other
                // scout a copy named after s[0], and the 炮手's shot gives nobody anything.
                var clone = HeldAmulet(c).GetComponent<Action_CloneSelectedItem>();
                clone.selected = NewItem(c.characterName);
                clone.RPCA_Shoot(default);
            }
            Assert.Equal(new[] { 0, 1, 1 }, s.Select(c => c.player.items.Count(i => i.name == s[0].characterName)));
            Assert.DoesNotContain(s.SelectMany(c => c.player.items), i => i.name == s[1].characterName);
        }

        [Fact]
        public void FedAmuletGivesTheTargetStamina()
        {
            Character[] s = Stage("残魂", "炮手", "炮手");
            foreach (Item amulet in new[] { HeldAmulet(s[0]), HeldAmulet(s[2]) })
            {
                // Two feeds land on s[1], one from the 残魂's amulet and one from a 炮手's. The stub
                // only changes Hunger, so the 0.2 extra stamina in all is expected from the class.
                amulet.SendFeedDataRPC(s[1].Actor);
                amulet.FinishCastSecondary();
            }
            Assert.Equal(0.2f, s[1].extraStamina);
        }

        [Fact]
        public void LocalSoulJudgesAndReportsWithACooldown()
        {
            var info = new List<string>();
            var warn = new List<string>();
            // Info and warning messages are collected into lists so the test can count them.
            MilesSoulLocal.Instance.Configure(info.Add, warn.Add);
            Character[] s = Stage("残魂", "炮手");
            Item amulet = HeldAmulet(s[0]), others = HeldAmulet(s[1]);
            amulet.GetComponent<Action_CloneSelectedItem>().selected = NewItem("Rope");
            Action toggle = amulet.GetComponent<AmuletBase>().ToggleGem;
            Action[] abilities =
            {
                toggle,
                amulet.GetComponent<Action_HealingGem>().RunAction,
                amulet.GetComponent<Action_SuperJumpAmulet>().RunAction,
                () => amulet.GetComponent<Action_CloneSelectedItem>().RPCA_Shoot(default),
                () => { amulet.SendFeedDataRPC(s[1].Actor); amulet.FinishCastSecondary(); },
            };
            // This is set after staging, because Stage resets localCharacter to null.
            Character.localCharacter = s[0];
            // Before each use the clock moves on by the judge cooldown, and the five uses are
            // expected to report 10 info messages in all. The toggle right after, with no wait,
            // gives one warning.
            foreach (Action use in abilities)
            {
                Time.time += ModConfig.MilesSoul.SealPowerClientJudgeCooldown.Value;
                use();
            }
            Assert.Equal(10, info.Count);
            toggle();
            Assert.Single(warn);
            // Once another scout is the local one, its amulet use is expected to report nothing
            // new.
            Character.localCharacter = s[1];
            Time.time += ModConfig.MilesSoul.SealPowerClientJudgeCooldown.Value;
            others.GetComponent<AmuletBase>().ToggleGem();
            Assert.Equal(10, info.Count);
        }
    }
}
