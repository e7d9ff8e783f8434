/*
 * Patches for the class lifecycle and for showing classes. Lighting a campfire rerolls every
 * living character, respawn chests hand out the 转职券 item, consuming it picks a new class, and a
 * revive keeps the old one. Name display and checkpoint flags read the same class map.
 */
using System.Collections.Generic;
using System.Linq;
using RollOfTheScout.Config;
using UnityEngine;
using static RollOfTheScout.HostClassManager;

namespace RollOfTheScout.Patches
{
    public static class CampfireLightPatch
    {
        /// <summary>
        /// Does nothing when the manager does not exist.
        /// </summary>
        public static void Postfix() => Instance?.RollAll();
    }

    public static class RespawnChestPatch
    {
        public static void Prefix(RespawnChest __instance, List<Transform> spawnSpots)
        {
            // An empty spot list leaves the chest unchanged.
            if (spawnSpots.Count == 0) { return; }
            __instance.spawnedItems.Add(Spawn("转职券", spawnSpots[0].position));
        }
    }

    public static class ReclassConsumePatch
    {
        public static void Prefix(Item __instance, int consumerActor)
        {
            Character eater = ByActor(consumerActor);
            if (__instance.name != "转职券" || eater == null || Instance == null) { return; }
            // Excludes the current class, so an assigned eater has 26 choices and an unassigned
            // eater has all 27.
            string[] others = ClassIds.Where(id => id != Instance.GetClass(eater)).ToArray();
            Instance.Assign(eater, others[Random.Range(0, others.Length)]);
        }
    }

    public static class ReviveCharacterPatch
    {
        /// <summary>
        /// Harmony passes __state from prefix to postfix, so the class read before the revive is
        /// restored after it. This reapplies Assign effects such as the 太空人 bonus.
        /// </summary>
        public static void Prefix(Character __instance, out string __state) => __state = Instance?.GetClass(__instance);

        public static void Postfix(Character __instance, string __state)
        {
            if (__state != null) { Instance.Assign(__instance, __state); }
        }
    }

    public static class CarryReleaseWatchdogPatch
    {
        public static void Postfix(CharacterCarrying __instance)
        {
            // Releases a carried character once it is dead.
            if (__instance.carriedPlayer != null && __instance.carriedPlayer.dead) { __instance.carriedPlayer = null; }
        }
    }

    public static class DisplayNamePatch
    {
        public static void Postfix(UIPlayerNames __instance, int actor)
        {
            string id = Instance?.GetLocalClassNameByActor(actor);
            if (ModConfig.General.NamePrefix.Value && !string.IsNullOrEmpty(id))
            {
                __instance.shown[actor] = "[" + id + "] " + __instance.shown[actor];
            }
        }
    }

    public static class CheckpointFlagPatch
    {
        public static void Postfix(CheckpointFlag __instance)
        {
            List<Character> near = Near(__instance.transform.position, ModConfig.Scout.TeamRadius.Value);
            // One 童军 within TeamRadius is enough for everyone in range, including the 童军 itself,
            // to get 0.1 extra stamina.
            if (!near.Any(c => Is(c, "童军"))) { return; }
            foreach (Character c in near) { c.AddExtraStamina(0.1f); }
        }
    }
}
