/*
 * Client-side counterpart of the 残魂 patches: each patched amulet action asks Judge whether it
 * counts and reports completion through Done. Judge passes only when the item is held by the local
 * character, whose class is 残魂, and the shared cooldown has elapsed. It logs through the info and
 * warn delegates given to Configure. Prefixes keep the verdict in __state, so the postfix logs
 * completion only for actions that were judged.
 */
using System;
using Peak;
using RollOfTheScout.Config;
using UnityEngine;

namespace RollOfTheScout.Shared
{
    // 迈尔斯残魂本机端：本机角色为残魂时判定并报告其能力
    public class MilesSoulLocal : MonoBehaviour
    {
        public static MilesSoulLocal Instance;
        private Action<string> info;
        private Action<string> warn;
        /// <summary>
        /// Starts at negative infinity, so the first judgement always clears the cooldown.
        /// </summary>
        private float lastJudged = float.NegativeInfinity;

        private void Awake() => Instance = this;

        public void Configure(Action<string> info, Action<string> warn)
        {
            this.info = info;
            this.warn = warn;
        }

        public bool Judge(Item item, string ability)
        {
            Character c = item?.holderCharacter;
            if (c == null || c != Character.localCharacter || !HostClassManager.Is(c, "残魂")) { return false; }
            // Example with a cooldown of 1: a pass at 10.0 blocks calls until 11.0. Rejected calls
            // do not restart the cooldown, because lastJudged changes only on a pass.
            if (Time.time - lastJudged < ModConfig.MilesSoul.SealPowerClientJudgeCooldown.Value)
            {
                warn?.Invoke("残魂本机·" + ability + "：判定冷却中，已拒绝");
                return false;
            }
            lastJudged = Time.time;
            info?.Invoke("残魂本机·" + ability + "：判定通过");
            return true;
        }

        /// <summary>
        /// Returns false when no instance exists, which also keeps Done from touching a null
        /// Instance.
        /// </summary>
        internal static bool JudgeOn(Component c, string ability) =>
            Instance != null && Instance.Judge(c.GetComponent<Item>(), ability);

        internal static void Done(bool judged, string ability)
        {
            // Reached only when judged is true, which JudgeOn returns only while Instance is set.
            if (judged) { Instance.info?.Invoke("残魂本机·" + ability + "：已完成"); }
        }
    }

    public static class MilesLocalClonePatch
    {
        public static void Postfix(Action_CloneSelectedItem __instance) =>
            MilesSoulLocal.Done(MilesSoulLocal.JudgeOn(__instance, "童军的盛情"), "童军的盛情");
    }

    public static class MilesLocalGemUsePatch
    {
        public static void ToggleGemPrefix(AmuletBase __instance, out bool __state) => __state = MilesSoulLocal.JudgeOn(__instance, "宝石使用");
        public static void ToggleGemPostfix(bool __state) => MilesSoulLocal.Done(__state, "宝石使用");
        public static void HealingGemPrefix(Action_HealingGem __instance, out bool __state) => __state = MilesSoulLocal.JudgeOn(__instance, "童军的毅力");
        public static void HealingGemPostfix(bool __state) => MilesSoulLocal.Done(__state, "童军的毅力");
        public static void SuperJumpPrefix(Action_SuperJumpAmulet __instance, out bool __state) => __state = MilesSoulLocal.JudgeOn(__instance, "童军的进取");
        public static void SuperJumpPostfix(bool __state) => MilesSoulLocal.Done(__state, "童军的进取");
    }

    public static class MilesLocalFeedPatch
    {
        public static void Prefix(Item __instance, out bool __state) => __state = MilesSoulLocal.JudgeOn(__instance, "宝石喂食");
        public static void Postfix(bool __state) => MilesSoulLocal.Done(__state, "宝石喂食");
    }
}
