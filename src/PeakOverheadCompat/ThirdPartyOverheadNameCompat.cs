/*
 * When OverheadNames.NameTag.SetName can be found by reflection, patches it with a prefix that
 * puts "[class] " before the name; otherwise it does nothing. The class lookup delegate is stored
 * before patching because the prefix calls it on every SetName.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace RollOfTheScout.PeakOverheadCompat
{
    // 第三方头顶名字模组（OverheadNames）兼容：已加载时在其名字前加职业
    public static class ThirdPartyOverheadNameCompat
    {
        private static Func<int, string> classNameByActor;

        public static void Initialize(Func<int, string> classNameByActor, Action<string> warn)
        {
            ThirdPartyOverheadNameCompat.classNameByActor = classNameByActor;
            Type tagType = AccessTools.TypeByName("OverheadNames.NameTag");
            MethodInfo setName = tagType == null ? null : AccessTools.Method(tagType, "SetName");
            // Returns quietly when either the type or the method lookup fails.
            if (setName == null) { return; }
            try
            {
                Plugin.HarmonyInstance.Patch(setName,
                    prefix: new HarmonyMethod(typeof(ThirdPartyOverheadNameCompat), nameof(SetNamePrefix)));
            }
            catch (Exception x)
            {
                // A failed patch is only reported through warn; the rest of the mod continues.
                warn("[RollOfTheScout] 第三方头顶名字兼容补丁失败：" + x.Message);
            }
        }

        private static void SetNamePrefix(object __instance, ref string name)
        {
            // Reads the tag's "actor" field through Traverse. A null or empty class leaves the
            // name unchanged.
            string id = classNameByActor(Traverse.Create(__instance).Field("actor").GetValue<int>());
            if (!string.IsNullOrEmpty(id)) { name = "[" + id + "] " + name; }
        }
    }
}
