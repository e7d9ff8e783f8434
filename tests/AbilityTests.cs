/*
 * Checks each class ability by staging scouts with Host.Stage, calling the game stubs' RPC and
 * status methods directly and comparing the resulting stamina, statuses, positions or item counts.
 * The assertions hold only if the plugin that Host loads changes these stub methods' plain
 * effects. So each test sets the class holder s[0] against scouts of other classes, which keep
 * plain stub behaviour. Expected values are literals traced through the stubs or ModConfig
 * entries, so a changed config default moves the expectation with it.
 */
using System;
using System.Linq;
using Peak.Afflictions;
using Photon.Pun;
using RollOfTheScout.Config;
using UnityEngine;
using Xunit;
using static RollOfTheScout.Tests.Host;

namespace RollOfTheScout.Tests
{
    // s[0] has the class, the others are of another class
    public class AbilityTests
    {
        [Fact]
        public void ProgrammerExtraStaminaWrapsAround()
        {
            Character[] s = Stage("程序员", "炮手");
            // Each scout gets 0.9 and then 0.3, 1.2 in all. The stub clamps the other class to 1,
            // while the 程序员 is expected to wrap round to 0.2. Rounding to four places absorbs
            // float error from 1.2 − 1.
            foreach (Character c in s) { c.AddExtraStamina(0.9f); c.AddExtraStamina(0.3f); }
            Assert.Equal(new[] { 0.2f, 1f }, s.Select(c => MathF.Round(c.extraStamina, 4)));
        }

        [Fact]
        public void ChallengerRefusesTheHook()
        {
            Character[] s = Stage("挑战者", "炮手");
            var hook = new GameObject("RescueHook").AddComponent<RescueHook>();
            // The hook is expected to refuse the 挑战者 and leave rescuing null, yet still take a
            // scout of another class.
            hook.RPCA_RescueCharacter(s[0].GetComponent<PhotonView>());
            Assert.Null(hook.rescuing);
            hook.RPCA_RescueCharacter(s[1].GetComponent<PhotonView>());
            Assert.Same(s[1], hook.rescuing);
        }

        [Fact]
        public void IllustratorEmoteCheersOthers()
        {
            Character[] s = Stage("插画家", "炮手", "炮手");
            foreach (Character c in s.Take(2)) { c.GetComponent<CharacterAnimations>().RPCA_PlayRemove("Wave"); }
            // Only s[0] and s[1] emote. The 插画家's emote gives 0.05 extra stamina to every other
            // scout and none to itself, while s[1]'s emote adds nothing, so the result is 0, 0.05,
            // 0.05.
            Assert.Equal(new[] { 0f, 0.05f, 0.05f }, s.Select(c => c.extraStamina));
        }

        [Fact]
        public void TornadoTargetsALivingMage()
        {
            Character[] s = Stage("炮手", "法师");
            var tornado = new GameObject("Tornado").AddComponent<Tornado>();
            // The stub picks the first living scout, which would be s[0]. The 法师 is expected to
            // draw the tornado instead and take BacklashCurse as Curse, and once the 法师 is dead
            // the plain choice of s[0] returns.
            tornado.PickTarget();
            Assert.Same(s[1], tornado.target);
            Assert.Equal(ModConfig.Mage.BacklashCurse.Value, s[1].GetStatus("Curse"));
            s[1].dead = true;
            tornado.PickTarget();
            Assert.Same(s[0], tornado.target);
        }

        [Fact]
        public void CooksGainAndChefGetsGassed()
        {
            Character[] s = Stage("特级厨师", "炊事员", "炮手");
            var cooking = new GameObject("Pot").AddComponent<ItemCooking>();
            int n = ModConfig.MasterChef.GasPoisonEveryN.Value;
            // The loop runs n − 1 cooks and leaves no Poison. Only the nth gives the 特级厨师 0.1
            // Poison, while both cooking classes gain 0.1 extra stamina per cook, 0.1 * n in all,
            // and the 炮手 gains nothing.
            for (int i = 1; i < n; i++) { cooking.FinishCookingImpl(); }
            Assert.Equal(0f, s[0].GetStatus("Poison"));
            cooking.FinishCookingImpl();
            Assert.Equal(0.1f, s[0].GetStatus("Poison"));
            Assert.Equal(new[] { 0.1f * n, 0.1f * n, 0f }, s.Select(c => c.extraStamina));
        }

        [Fact]
        public void PacifistKicksTheNearestOrItself()
        {
            Character[] s = Stage("和平主义者", "炮手", "炮手");
            // s[2] at distance 1 is nearer to s[0] at the origin than s[1] at 1.5. The 和平主义者's
            // reach is expected to be cancelled and to kick s[2] for KickHitStamina, while the 炮手
            // reaches as normal.
            s[1].transform.position = new Vector3(1.5f, 0f, 0f);
            s[2].transform.position = new Vector3(1f, 0f, 0f);
            foreach (Character c in s.Take(2)) { c.GetComponent<CharacterGrabbing>().RPCA_StartReaching(); }
            Assert.Equal(new[] { false, true }, s.Take(2).Select(c => c.GetComponent<CharacterGrabbing>().isReaching));
            Assert.Equal(new[] { 1f, 1f, 1f - ModConfig.Pacifist.KickHitStamina.Value }, s.Select(c => c.stamina));
            // With both others at distance 5 the kick is expected to miss, and s[0] pays
            // KickMissStamina itself.
            s[2].transform.position = s[1].transform.position = new Vector3(5f, 0f, 0f);
            s[0].GetComponent<CharacterGrabbing>().RPCA_StartReaching();
            Assert.Equal(1f - ModConfig.Pacifist.KickMissStamina.Value, s[0].stamina);
        }

        [Fact]
        public void NarcissistLovesSunscreen()
        {
            Character[] s = Stage("自恋狂", "炮手");
            foreach (Character c in s)
            {
                Item spray = NewItem("Sunscreen");
                c.player.AddItem(spray);
                // The stub's ReduceUses only decrements and its Sunscreen OnApplied and Stack do
                // nothing. So the 0.1 Curse and 0.2 extra stamina expected on s[0] come only from
                // its class, and the other scout gets none.
                spray.gameObject.AddComponent<Action_ReduceUses>().ReduceUsesRPC();
                var sunscreen = new Affliction_Sunscreen { character = c };
                sunscreen.OnApplied();
                sunscreen.Stack(sunscreen);
            }
            Assert.Equal(new[] { 0.1f, 0f }, s.Select(c => c.GetStatus("Curse")));
            Assert.Equal(new[] { 0.2f, 0f }, s.Select(c => c.extraStamina));
        }

        [Fact]
        public void BandTootWakesOthers()
        {
            Character[] s = Stage("乐队成员", "炮手", "炮手");
            // Every scout starts at 0.5 Drowsy. The 乐队成员's toot takes 0.1 from each other scout
            // and none from itself, and s[1]'s toot does nothing, which gives 0.5, 0.4, 0.4.
            foreach (Character c in s) { c.AddStatus("Drowsy", 0.5f); }
            foreach (Character c in s.Take(2))
            {
                Item bugle = NewItem("Bugle");
                c.player.AddItem(bugle);
                bugle.gameObject.AddComponent<BugleSFX>().RPC_StartToot(0);
            }
            Assert.Equal(new[] { 0.5f, 0.4f, 0.4f }, s.Select(c => c.GetStatus("Drowsy")));
        }

        [Fact]
        public void GunnerFliesTwiceAsFar()
        {
            Character[] s = Stage("炮手", "刺客");
            var cannon = new GameObject("ScoutCannon").AddComponent<ScoutCannon>();
            // The stub moves each target by launchVector, 10 along z. The 炮手 is expected to land
            // at 20, twice that, and the 刺客 at the plain 10.
            foreach (Character c in s) { cannon.RPCA_LaunchTarget(c.Actor); }
            Assert.Equal(new[] { 20f, 10f }, s.Select(c => c.transform.position.z));
        }

        [Fact]
        public void ScoutNearLuggageGetsMoreGranola()
        {
            Stage("童军", "炮手");
            var near = new GameObject("Luggage").AddComponent<Luggage>();
            var far = new GameObject("Luggage").AddComponent<Luggage>();
            // Both scouts stand at the origin with the near luggage, and the far one is TeamRadius
            // + 1 away. The stub spawns one Granola per opening, so the near luggage's second item
            // comes from the 童军 being within TeamRadius.
            far.transform.position = new Vector3(ModConfig.Scout.TeamRadius.Value + 1f, 0f, 0f);
            near.OpenLuggageRPC(true);
            far.OpenLuggageRPC(true);
            Assert.Equal(new[] { 2, 1 }, new[] { near, far }.Select(l => l.spawnedItems.Count));
        }
    }
}
