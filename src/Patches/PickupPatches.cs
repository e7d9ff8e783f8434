/*
 * Class-based pickup patches in two groups. Player.AddItem prefixes see the player and the added
 * item; Item.RequestPickup prefixes get the PhotonView of the character picking up. Bool prefixes
 * that return false cancel the pickup, while the others change statuses or rewrite the item's name
 * or weight before the game continues. Later checks match on the rewritten names, such as Candy in
 * TricksterEatPatch.
 */
using System.Collections.Generic;
using Photon.Pun;
using RollOfTheScout.Config;
using UnityEngine;
using static RollOfTheScout.HostClassManager;

namespace RollOfTheScout.Patches
{
    // Player.AddItem 前缀
    public static class AssassinPickupPatch
    {
        public static bool Prefix(Player __instance, ref bool __result)
        {
            // A 刺客 already holding two or more items is refused: __result is set to false and the
            // original is skipped.
            if (!Is(__instance.character, "刺客") || __instance.items.Count < 2) { return true; }
            __result = false;
            return false;
        }
    }

    public static class SavagePickupPatch
    {
        public static void Prefix(Player __instance, Item item)
        {
            if (Is(__instance.character, "野人") && (item.name == "Book" || item.name == "Scroll"))
            {
                __instance.character.AddStatus("Poison", 0.1f);
            }
        }
    }

    public static class NecromancerPickupPatch
    {
        public static void Prefix(Player __instance, Item item)
        {
            if (!Is(__instance.character, "死灵法师")) { return; }
            // A Bone heals 0.1 injury; a PandorasLunchbox is renamed BookOfBones as it is added.
            if (item.name == "Bone") { __instance.character.AddStatus("Injury", -0.1f); }
            else if (item.name == "PandorasLunchbox") { item.name = "BookOfBones"; }
        }
    }

    public static class BandPickupPatch
    {
        public static void Prefix(Player __instance, Item item)
        {
            if (Is(__instance.character, "乐队成员") && item.name == "Bugle") { __instance.character.AddExtraStamina(0.1f); }
        }
    }

    // Item.RequestPickup 前缀：view 即拾取者
    public static class PandoraPickupPatch
    {
        /// <summary>
        /// Each pickup adds 0.05 to one of these four, each equally likely.
        /// </summary>
        private static readonly string[] Statuses = { "Poison", "Curse", "Drowsy", "Hunger" };

        public static void Prefix(PhotonView view)
        {
            Character c = view.GetComponent<Character>();
            if (Is(c, "潘多拉")) { c.AddStatus(Statuses[Random.Range(0, Statuses.Length)], 0.05f); }
        }
    }

    public static class SaintPickupPatch
    {
        /// <summary>
        /// A 圣人 can only pick up items whose uses are full.
        /// </summary>
        public static bool Prefix(Item __instance, PhotonView view) =>
            !Is(view.GetComponent<Character>(), "圣人") || __instance.uses >= __instance.totalUses;
    }

    public static class ChallengerDisdainPickupPatch
    {
        /// <summary>
        /// A 挑战者 cannot pick up Bandages or FirstAidKit.
        /// </summary>
        public static bool Prefix(Item __instance, PhotonView view) =>
            !Is(view.GetComponent<Character>(), "挑战者") || (__instance.name != "Bandages" && __instance.name != "FirstAidKit");
    }

    public static class QuDecomposerPickupPatch
    {
        public static bool Prefix(Item __instance, PhotonView view)
        {
            Character c = view.GetComponent<Character>();
            // Full items go through normally. Any partly used item is refused and instead lowers
            // the 区's hunger by 0.1.
            if (!Is(c, "区") || __instance.uses >= __instance.totalUses) { return true; }
            c.AddStatus("Hunger", -0.1f);
            return false;
        }
    }

    public static class AstronautPickupPatch
    {
        public static void Prefix(Item __instance, PhotonView view)
        {
            if (Is(view.GetComponent<Character>(), "太空人")) { __instance.weight = 0f; }
        }
    }

    public static class ChaosEndermanPickupPatch
    {
        // 带末影标记的物品
        internal static readonly HashSet<Item> Marked = new HashSet<Item>();

        public static void Prefix(Item __instance, PhotonView view)
        {
            Character c = view.GetComponent<Character>();
            if (!Is(c, "混乱末影人")) { return; }
            Character other = RandomOther(c);
            if (other != null)
            {
                // The temporary copy lets both characters trade places.
                Vector3 p = c.transform.position;
                c.transform.position = other.transform.position;
                other.transform.position = p;
            }
            // The item is marked even when no other character exists to swap with;
            // ChaosEndermanEatPatch reads this mark.
            Marked.Add(__instance);
        }
    }

    public static class GargoylePickupPatch
    {
        public static void Prefix(Item __instance, PhotonView view)
        {
            // The rename applies before the pickup continues, so later name checks see Stone.
            if (Is(view.GetComponent<Character>(), "石像鬼")) { __instance.name = "Stone"; }
        }
    }

    public static class AlchemistPickupPatch
    {
        /// <summary>
        /// Counts pickups per alchemist actor for as long as the process runs.
        /// </summary>
        private static readonly Dictionary<int, int> Pickups = new Dictionary<int, int>();

        public static void Prefix(PhotonView view)
        {
            Character c = view.GetComponent<Character>();
            if (!Is(c, "炼金术士")) { return; }
            c.AddExtraStamina(0.1f);
            c.AddStatus("Poison", ModConfig.Alchemist.EquivalentExchangeNegative.Value);
            Pickups[c.Actor] = Pickups.TryGetValue(c.Actor, out int n) ? n + 1 : 1;
            // With N = 3, the drain happens on pickups 3, 6, 9; other pickups stop after the
            // stamina bonus and the poison.
            if (Pickups[c.Actor] % ModConfig.Alchemist.EnergyDrainEveryN.Value != 0) { return; }
            Character other = RandomOther(c);
            if (other != null)
            {
                // Moves 0.1 stamina from a random other living character to the alchemist; nothing
                // happens when the alchemist is alone.
                other.stamina -= 0.1f;
                c.stamina += 0.1f;
            }
        }
    }

    public static class TricksterPickupPatch
    {
        public static void Prefix(Item __instance, PhotonView view)
        {
            // Renamed items count as Candy for TricksterEatPatch.
            if (Is(view.GetComponent<Character>(), "捣蛋鬼")) { __instance.name = "Candy"; }
        }
    }
}
