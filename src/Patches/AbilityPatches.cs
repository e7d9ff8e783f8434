/*
 * Harmony patches for class abilities triggered by game events. Each prefix or postfix first
 * checks the involved character's class through HostClassManager.Is and otherwise leaves the game
 * method alone. A bool prefix that returns false skips the original method. Some amounts are fixed
 * literals here, while others come from ModConfig.
 */
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using RollOfTheScout.Config;
using UnityEngine;
using static RollOfTheScout.HostClassManager;

namespace RollOfTheScout.Patches
{
    public static class ProgrammerOverflowPatch
    {
        // 溢出回绕：1.2 → 0.2
        public static bool Prefix(Character __instance, float add)
        {
            float total = __instance.extraStamina + add;
            // Totals up to exactly 1 run the original unchanged. For example, 0.7 + 0.5 = 1.2 is
            // stored as 0.2, and 2.3 becomes 0.3.
            if (!Is(__instance, "程序员") || total <= 1f) { return true; }
            __instance.extraStamina = total % 1f;
            return false;
        }
    }

    public static class ChallengerHookPatch
    {
        public static void Postfix(RescueHook __instance)
        {
            // Clearing the target after the hook's own method has run leaves a 挑战者 unrescued by
            // it.
            if (Is(__instance.rescuing, "挑战者")) { __instance.rescuing = null; }
        }
    }

    public static class EmotePatch
    {
        public static void Postfix(CharacterAnimations __instance)
        {
            Character c = __instance.GetComponent<Character>();
            if (!Is(c, "插画家")) { return; }
            // Each other living character gets 0.05 extra stamina per call.
            foreach (Character o in Others(c)) { o.AddExtraStamina(0.05f); }
        }
    }

    public static class TornadoPickTargetPatch
    {
        public static bool Prefix(Tornado __instance)
        {
            // Only the first living 法师 found is targeted. The tornado's original target choice
            // runs only when no 法师 exists.
            Character mage = Of("法师").FirstOrDefault();
            if (mage == null) { return true; }
            __instance.target = mage;
            mage.AddStatus("Curse", ModConfig.Mage.BacklashCurse.Value);
            return false;
        }
    }

    public static class CookingFinishPatch
    {
        /// <summary>
        /// Counts finished cooking per 特级厨师 actor for as long as the process runs.
        /// </summary>
        private static readonly Dictionary<int, int> Cooked = new Dictionary<int, int>();

        public static void Prefix()
        {
            // Both chef classes get 0.1 extra stamina before the game's own finish logic runs.
            foreach (Character c in Of("特级厨师").Concat(Of("炊事员"))) { c.AddExtraStamina(0.1f); }
            foreach (Character chef in Of("特级厨师"))
            {
                Cooked[chef.Actor] = Cooked.TryGetValue(chef.Actor, out int n) ? n + 1 : 1;
                // With N = 3, a chef is poisoned on counts 3, 6, 9 and so on.
                if (Cooked[chef.Actor] % ModConfig.MasterChef.GasPoisonEveryN.Value == 0) { chef.AddStatus("Poison", 0.1f); }
            }
        }
    }

    public static class PacifistReachPatch
    {
        // 伸手改为踢人
        public static void Postfix(CharacterGrabbing __instance)
        {
            Character p = __instance.GetComponent<Character>();
            if (!Is(p, "和平主义者")) { return; }
            // Cancels the reach so the grab does not happen.
            __instance.isReaching = false;
            // Picks the nearest other living character within 2 units. p is excluded because Near
            // includes the character at the centre.
            Character target = Near(p.transform.position, 2f).Where(o => o != p)
                .OrderBy(o => Vector3.Distance(o.transform.position, p.transform.position)).FirstOrDefault();
            if (target != null) { target.stamina -= ModConfig.Pacifist.KickHitStamina.Value; }
            else { p.stamina -= ModConfig.Pacifist.KickMissStamina.Value; }
        }
    }

    public static class SunscreenUsePatch
    {
        public static void Postfix(Action_ReduceUses __instance)
        {
            Item item = __instance.GetComponent<Item>();
            // Only applies when the last use is spent and the holder is 自恋狂.
            if (item.name == "Sunscreen" && item.uses <= 0 && Is(item.holderCharacter, "自恋狂"))
            {
                item.holderCharacter.AddStatus("Curse", 0.1f);
            }
        }
    }

    public static class NarcissistSunscreenStatusPatch
    {
        /// <summary>
        /// Both applying and stacking sunscreen give a 自恋狂 0.1 extra stamina.
        /// </summary>
        public static void OnAppliedPostfix(Affliction_Sunscreen __instance) => Pamper(__instance.character);

        public static void StackPostfix(Affliction_Sunscreen __instance) => Pamper(__instance.character);

        private static void Pamper(Character c)
        {
            if (Is(c, "自恋狂")) { c.AddExtraStamina(0.1f); }
        }
    }

    public static class BandBuglePatch
    {
        public static void StartTootPostfix(BugleSFX __instance)
        {
            Character c = Holder(__instance);
            if (!Is(c, "乐队成员")) { return; }
            // The negative amount lowers drowsiness on every other living character.
            foreach (Character o in Others(c)) { o.AddStatus("Drowsy", -0.1f); }
        }
    }

    public static class GunnerCannonPatch
    {
        public static void Postfix(ScoutCannon __instance, int targetActor)
        {
            Character c = ByActor(targetActor);
            // Adds the launch vector once more after the cannon's own handling.
            if (Is(c, "炮手")) { c.transform.position += __instance.launchVector; }
        }
    }

    public static class ScoutLuggagePatch
    {
        public static void Postfix(Luggage __instance, bool spawnItems)
        {
            Vector3 at = __instance.transform.position;
            // Requires spawnItems to be true and at least one living 童军 within TeamRadius of the
            // luggage.
            if (!spawnItems || !Near(at, ModConfig.Scout.TeamRadius.Value).Any(c => Is(c, "童军"))) { return; }
            __instance.spawnedItems.Add(Spawn("Granola", at));
        }
    }
}
