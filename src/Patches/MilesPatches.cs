/*
 * Host-side abilities of the 残魂 class, built around amulets. Pickups are limited to amulets, the
 * first amulet added activates its gem, and gem actions and item clones are mirrored onto every
 * other living character. Prefix/postfix pairs pass a before-value through Harmony's __state so
 * the postfix can measure what the original method changed. The feed patches pair up through
 * Targets: the start postfix records an amulet's target, and the gem patch removes it.
 */
using System.Collections.Generic;
using Peak;
using Photon.Pun;
using UnityEngine;
using static RollOfTheScout.HostClassManager;

namespace RollOfTheScout.Patches
{
    // 迈尔斯残魂（主机端）
    public static class MilesPickupPatch
    {
        // 封印之力：只能拿护符
        public static bool Prefix(Item __instance, PhotonView view) =>
            !Is(view.GetComponent<Character>(), "残魂") || __instance.GetComponent<AmuletBase>() != null;
    }

    public static class MilesAddItemPickupPatch
    {
        /// <summary>
        /// Tracks actors that already got the free activation. Add returns false for repeats, so
        /// each actor gets it only once while the process runs.
        /// </summary>
        private static readonly HashSet<int> HadAmulet = new HashSet<int>();

        public static void Prefix(Player __instance, Item item)
        {
            AmuletBase amulet = item.GetComponent<AmuletBase>();
            if (amulet != null && Is(__instance.character, "残魂") && HadAmulet.Add(__instance.character.Actor))
            {
                amulet.RPC_GemActiveChanged(true);
            }
        }
    }

    public static class MilesGemActivePatch
    {
        public static void Postfix(AmuletBase __instance, bool active)
        {
            Character c = Holder(__instance);
            // Adding the negative of the current curse brings it to zero.
            if (active && Is(c, "残魂")) { c.AddStatus("Curse", -c.GetStatus("Curse")); }
        }
    }

    public static class MilesGemUsePatch
    {
        public static void ToggleGemPrefix(AmuletBase __instance, out bool __state) => __state = __instance.gemActive;

        public static void ToggleGemPostfix(AmuletBase __instance, bool __state)
        {
            Character c = Holder(__instance);
            // Only an off-to-on change grants 0.1; turning the gem off gives nothing.
            if (!__state && __instance.gemActive && Is(c, "残魂")) { c.AddExtraStamina(0.1f); }
        }

        public static void HealingGemPrefix(Action_HealingGem __instance, out float __state) =>
            __state = Holder(__instance)?.GetStatus("Injury") ?? 0f;

        public static void HealingGemPostfix(Action_HealingGem __instance, float __state)
        {
            Character c = Holder(__instance);
            if (!Is(c, "残魂")) { return; }
            // Example: injury 0.4 before and 0.1 after gives healed = 0.3, which is removed from
            // each other character's injury.
            float healed = __state - c.GetStatus("Injury");
            foreach (Character o in Others(c)) { o.AddStatus("Injury", -healed); }
        }

        public static void SuperJumpAmuletPrefix(Action_SuperJumpAmulet __instance, out float __state) =>
            __state = Holder(__instance)?.transform.position.y ?? 0f;

        public static void SuperJumpAmuletPostfix(Action_SuperJumpAmulet __instance, float __state)
        {
            Character c = Holder(__instance);
            if (!Is(c, "残魂")) { return; }
            // Others rise by the same vertical distance the holder gained. For example, a holder
            // going from 5 to 12 lifts each other character by 7.
            var lift = new Vector3(0f, c.transform.position.y - __state, 0f);
            foreach (Character o in Others(c)) { o.transform.position += lift; }
        }
    }

    public static class MilesClonePatch
    {
        public static void Postfix(Action_CloneSelectedItem __instance)
        {
            Character c = Holder(__instance);
            if (!Is(c, "残魂")) { return; }
            // Each other living character receives a fresh item that carries the selected item's
            // name.
            foreach (Character o in Others(c)) { o.player.AddItem(Spawn(__instance.selected.name, o.transform.position)); }
        }
    }

    public static class MilesFeedStartPatch
    {
        // 护符 → 喂食目标
        internal static readonly Dictionary<Item, int> Targets = new Dictionary<Item, int>();

        public static void Postfix(Item __instance, int targetActor)
        {
            if (Is(__instance.holderCharacter, "残魂") && __instance.GetComponent<AmuletBase>() != null)
            {
                // A later call for the same amulet overwrites the recorded target.
                Targets[__instance] = targetActor;
            }
        }
    }

    public static class MilesFeedGemPatch
    {
        public static void Prefix(Item __instance, out int __state) =>
            __state = MilesFeedStartPatch.Targets.Remove(__instance, out int target) ? target : 0;

        /// <summary>
        /// Gives 0.2 extra stamina to the target actor when ByActor finds one.
        /// </summary>
        public static void Postfix(int __state) => ByActor(__state)?.AddExtraStamina(0.2f);
    }
}
