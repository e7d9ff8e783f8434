/*
 * Serves as the BepInEx entry point. On Awake it sets up logging and configuration, then migrates
 * config defaults between plugin versions, adds the runtime components, and hooks game methods
 * with Harmony. Config migration keeps two sidecar files next to the .cfg: a ".defaults" snapshot
 * of every entry's default value and a ".rev" marker holding the last version that ran. Together
 * they decide which saved values are forced back to new defaults. Each hook target is found by
 * reflection and sent through TryPatch, so a missing method is logged and skipped without stopping
 * startup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using RollOfTheScout.Config;
using RollOfTheScout.Patches;

namespace RollOfTheScout
{
    /// <summary>
    /// The version string here becomes Info.Metadata.Version, which CurrentVersion reads. It is
    /// therefore the value written into the .rev marker and the snapshot header, and bumping it is
    /// what triggers migration on the next launch.
    /// </summary>
    [BepInPlugin(Guid, "RollOfTheScout", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the BepInEx plugin id and as the Harmony instance id.
        /// </summary>
        public const string Guid = "com.zenredor.RollOfTheScout";
        /// <summary>
        /// Static and internal so other types in this assembly can log through the plugin's source;
        /// it is null until Awake assigns it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Static handle to the same Harmony instance held in _harmony.
        /// </summary>
        internal static Harmony HarmonyInstance;

        private Harmony _harmony;

        /// <summary>
        /// Returns the plugin metadata version as a string, or "0.0.0" if any link in the chain is
        /// null or reading it throws. The result is compared ordinally against the .rev marker and
        /// the snapshot header.
        /// </summary>
        private string CurrentVersion
        {
            get
            {
                try
                {
                    return Info != null && Info.Metadata != null && Info.Metadata.Version != null
                        ? Info.Metadata.Version.ToString() : "0.0.0";
                }
                catch { return "0.0.0"; }
            }
        }

        // ── 配置默认值迁移 ────────────────────────────────────────────────────
        //   · 快照  <cfg>.defaults  记录上一次运行时各项的默认值；
        //   · 标记  <cfg>.rev       记录上一次运行的版本；
        //   · 有快照且版本不同：默认值发生变化的项重置为新默认值；
        //   · 无快照且版本不同：按 LegacyChangedKeys 登记的项重置（批次未知时取全部登记项）。
        private void MigrateConfigDefaults(BepInEx.Configuration.ConfigFile config, bool hadConfigFile)
        {
            // Any exception here, including file IO errors, skips the remaining steps and only
            // logs a warning, so plugin startup continues.
            try
            {
                // Without a config object or a file path there are no sidecar files to read or
                // write, so migration does nothing.
                if (config == null) { return; }
                // The sidecar paths are built from this path, e.g. "X.cfg" gives "X.cfg.defaults"
                // and "X.cfg.rev".
                string cfgPath = config.ConfigFilePath;
                if (string.IsNullOrEmpty(cfgPath)) { return; }

                // Read once so every comparison and write in this run uses the same version
                // string.
                string current = CurrentVersion;
                string snapPath = cfgPath + ".defaults";
                string revPath = cfgPath + ".rev";

                // 1) 批次标记（上一次运行的版本）
                string marker = null;
                // If the marker can't be read it stays null, which the later branches treat as an
                // unknown older version.
                try
                {
                    if (File.Exists(revPath)) { marker = File.ReadAllText(revPath).Trim(); }
                }
                catch { }

                // 2) 旧版默认值快照
                bool hasSnapshot = File.Exists(snapPath);
                // Stays null when the snapshot has no "#version" header line; snapshot mode still
                // runs in that case.
                string metaVersion = null;
                // Keys use the form "section\tkey", the same format built for live entries in step
                // 4, so lookups match ordinally.
                Dictionary<string, string> snapshot = new Dictionary<string, string>(StringComparer.Ordinal);
                if (hasSnapshot)
                {
                    bool first = true;
                    // A read failure here is not caught locally and ends the whole migration
                    // through the outer catch.
                    foreach (string ln in File.ReadAllLines(snapPath))
                    {
                        // Only the first line is checked for the header. If the first line isn't a
                        // header, it falls through and is parsed as a data line.
                        if (first)
                        {
                            first = false;
                            if (ln.StartsWith("#version\t", StringComparison.Ordinal))
                            {
                                // For example, the line "#version\t1.2.0" gives metaVersion
                                // "1.2.0".
                                metaVersion = ln.Substring("#version\t".Length).Trim();
                                continue;
                            }
                        }
                        // A data line is "section\tkey\tbase64(default)". Any line that doesn't
                        // split into exactly three fields is ignored, including one whose section
                        // or key holds a tab.
                        string[] parts = ln.Split('\t');
                        if (parts.Length != 3) { continue; }
                        // An entry with invalid base64 is dropped silently. When a section/key
                        // pair repeats, the later line overwrites the earlier one.
                        try
                        {
                            snapshot[parts[0] + "\t" + parts[1]]
                                = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
                        }
                        catch { }
                    }
                }

                // 3) 计算要强制重置的键集合
                //    snapshotMode = 按快照内容比对默认值；
                //    legacyChanged = 无快照时，按登记表中的键重置。
                bool snapshotMode = false;
                bool legacyChanged = false;
                HashSet<string> legacyChangedIds = null;
                string action;
                // On a fresh install nothing is reset, but the snapshot and marker below are still
                // written so the next version has something to compare against.
                if (!hadConfigFile)
                {
                    action = "首次安装（无旧配置）";                        // 新装：.cfg 正好反映本包正式版
                }
                else if (hasSnapshot && snapshot.Count > 0)
                {
                    // The snapshot was already taken by this version, so defaults can't have
                    // changed and nothing is reset.
                    if (string.Equals(metaVersion, current, StringComparison.Ordinal))
                    {
                        action = "同一正式版本 " + current + "（不迁移，仅刷新快照）"; // 同档已迁移正式版
                    }
                    else
                    {
                        // The snapshot comes from another version, or has no header: each entry's
                        // recorded default is compared with its current one. A snapshot file that
                        // exists but has no valid entries skips this branch and falls to the
                        // marker path below.
                        snapshotMode = true;
                        action = metaVersion == null
                            ? "无版本快照（按快照内容比对）"
                            : "快照版本 " + metaVersion + " → " + current;
                    }
                }
                else
                {
                    // 无快照：若 .rev 已与当前版本一致，说明这份 .cfg 已反映当前正式版 —— 不应再迁移。
                    if (string.Equals(marker, current, StringComparison.Ordinal))
                    {
                        // A matching .rev means this .cfg was already handled by the current
                        // version, so nothing is reset.
                        action = "同一正式版本 " + current + "（不迁移，仅刷新快照）";
                    }
                    else
                    {
                        // 只重置登记表中记录过默认值变化的项。
                        legacyChangedIds = ResolveLegacyChangedIds(marker);
                        legacyChanged = true;
                        action = marker == null
                            ? "未知旧版 → " + current + "（按全部历史变化处理）"
                            : "旧版批次 " + marker + " → " + current;
                    }
                }

                // 4) 强制重置（把值恢复为新默认值）
                int forced = 0;
                // Iterates the bound entries, so ModConfig.Initialize must have run first; an
                // entry that isn't bound is neither reset nor snapshotted.
                foreach (BepInEx.Configuration.ConfigDefinition def in config.Keys)
                {
                    BepInEx.Configuration.ConfigEntryBase entry = config[def];
                    if (entry == null) { continue; }
                    string fk = def.Section + "\t" + def.Key;
                    // Defaults are compared as TOML strings, the same conversion used when writing
                    // the snapshot.
                    string curDef = BepInEx.Configuration.TomlTypeConverter.ConvertToString(
                        entry.DefaultValue, entry.SettingType);
                    bool reset = false;
                    if (snapshotMode)
                    {
                        string oldDef;
                        // An entry missing from the snapshot is never reset. Example: old default
                        // "5", new default "3" gives reset; old "5", new "5" keeps the user's
                        // value.
                        if (snapshot.TryGetValue(fk, out oldDef))
                        {
                            reset = !string.Equals(oldDef, curDef, StringComparison.Ordinal);
                        }
                    }
                    else if (legacyChanged)
                    {
                        // In legacy mode, entries are matched only by the localized ids from
                        // ResolveLegacyChangedIds, whatever their defaults are.
                        reset = legacyChangedIds != null && legacyChangedIds.Contains(fk);
                    }
                    if (!reset) { continue; }

                    // Overwrites the user's current value with the new default; every entry not
                    // selected keeps its saved value.
                    entry.BoxedValue = entry.DefaultValue;
                    forced++;
                    Log.LogInfo("[RollOfTheScout] 配置默认值已更新并重置："
                        + def.Section + " / " + def.Key + " = " + curDef);
                }

                // 5) 刷新默认值快照（供下一次迁移比对）
                var sb = new StringBuilder();
                // The header goes first because the reader only recognizes "#version" on the first
                // line.
                sb.Append("#version\t").Append(current).Append('\n');
                foreach (BepInEx.Configuration.ConfigDefinition def in config.Keys)
                {
                    BepInEx.Configuration.ConfigEntryBase entry = config[def];
                    if (entry == null) { continue; }
                    // Defaults are base64-encoded so tabs or newlines in a value can't break the
                    // tab- and line-based format; a null conversion is stored as an empty string.
                    string dv = BepInEx.Configuration.TomlTypeConverter.ConvertToString(
                                    entry.DefaultValue, entry.SettingType) ?? string.Empty;
                    sb.Append(def.Section).Append('\t').Append(def.Key).Append('\t')
                      .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(dv))).Append('\n');
                }
                string newSnap = sb.ToString();
                // The file is rewritten only when its text would change, so an unchanged run does
                // no write.
                if (!hasSnapshot || File.ReadAllText(snapPath) != newSnap)
                {
                    // Written as UTF-8 without a byte order mark.
                    File.WriteAllText(snapPath, newSnap, new UTF8Encoding(false));
                }

                // 6) 刷新批次标记
                if (!string.Equals(marker, current, StringComparison.Ordinal))
                {
                    // Recording the current version means a later run of the same version takes
                    // one of the "no migration" branches.
                    File.WriteAllText(revPath, current);
                }

                // The config is saved only when at least one entry was reset; otherwise migration
                // leaves the .cfg file as it was.
                if (forced > 0)
                {
                    config.Save();
                    Log.LogWarning($"[RollOfTheScout] 配置迁移完成（{action}）：{forced} 项默认值发生变化并已强制重置，"
                        + "其余配置保持上一版数值不变。");
                }
            }
            catch (Exception x)
            {
                // Only the exception message is logged; startup continues with whatever values are
                // loaded.
                Log.LogWarning("[RollOfTheScout] 配置默认值迁移失败（已忽略）：" + x.Message);
            }
        }

        // 历史批次：登记各批次中默认值发生过变化的「职业\t配置键」。
        private static readonly Dictionary<string, string[]> LegacyChangedKeys = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["2026-10-25-bilingual3"] = new string[] {
                "M\t享受-无状态扣除",
                "残魂\t封印之力-客机判定冷却",
                "法师\t反噬-诅咒",
                "法师\t卷轴-发放间隔",
                "法师\t卷轴-骷髅诅咒",
                "法师\t献祭-自身诅咒",
                "和平主义者\t和平？-踢中体力",
                "和平主义者\t和平？-未中扣体力",
                "救火队员\t火线救援-额外体力",
                "救火队员\t尽职尽责-冷却",
                "救火队员\t尽职尽责-石化",
                "榔王\t上瘾-检查间隔",
                "榔王\t上瘾-困倦",
                "太空人\tNASA-额外增加",
                "太空人\t太空食品安全-中毒",
                "特级厨师\t煤气中毒-每N次",
                "童军\t集体-半径",
            },
            ["2026-10-31-halloween-hat-1"] = new string[] {
                "M\t享受-无状态扣除",
                "捣蛋鬼\t发糖-触发间隔",
                "法师\t反噬-诅咒",
                "法师\t卷轴-发放间隔",
                "法师\t卷轴-骷髅诅咒",
                "法师\t献祭-自身诅咒",
                "炼金术士\t等价交换-负面增加",
                "炼金术士\t能量汲取-触发次数",
                "救火队员\t火线救援-额外体力",
                "救火队员\t尽职尽责-冷却",
                "救火队员\t尽职尽责-石化",
                "榔王\t上瘾-检查间隔",
                "榔王\t上瘾-困倦",
                "太空人\tNASA-额外增加",
                "特级厨师\t煤气中毒-每N次",
            },
            ["2026-11-01-alchemist-1"] = new string[] {
                "M\t享受-无状态扣除",
                "捣蛋鬼\t发糖-触发间隔",
                "法师\t反噬-诅咒",
                "法师\t卷轴-发放间隔",
                "法师\t卷轴-骷髅诅咒",
                "法师\t献祭-自身诅咒",
                "救火队员\t火线救援-额外体力",
                "救火队员\t尽职尽责-冷却",
                "救火队员\t尽职尽责-石化",
                "榔王\t上瘾-检查间隔",
                "榔王\t上瘾-困倦",
                "太空人\tNASA-额外增加",
                "特级厨师\t煤气中毒-每N次",
            },
            ["2026-11-02-trickster-1"] = new string[] {
                "M\t享受-无状态扣除",
                "法师\t反噬-诅咒",
                "法师\t卷轴-发放间隔",
                "法师\t卷轴-骷髅诅咒",
                "法师\t献祭-自身诅咒",
                "救火队员\t火线救援-额外体力",
                "救火队员\t尽职尽责-冷却",
                "救火队员\t尽职尽责-石化",
                "榔王\t上瘾-检查间隔",
                "榔王\t上瘾-困倦",
                "太空人\tNASA-额外增加",
                "特级厨师\t煤气中毒-每N次",
            }
        };

        /// <summary>
        /// Picks the batch registered under the marker, or the union of all batches when the marker
        /// is empty or unknown; duplicates collapse in the set. Each "section\tkey" is passed
        /// through ConfigLocalization to the identifiers the bound entries now use, so the result
        /// can be compared directly with the "section\tkey" built in step 4.
        /// </summary>
        private static HashSet<string> ResolveLegacyChangedIds(string legacyMarker)
        {
            var result = new HashSet<string>(StringComparer.Ordinal);

            string[] keys;
            if (string.IsNullOrEmpty(legacyMarker)
                || !LegacyChangedKeys.TryGetValue(legacyMarker, out keys))
            {
                // 批次未知：取所有批次登记过的键
                var all = new List<string>();
                foreach (KeyValuePair<string, string[]> batch in LegacyChangedKeys)
                {
                    all.AddRange(batch.Value);
                }
                keys = all.ToArray();
            }

            foreach (string key in keys)
            {
                int tab = key.IndexOf('\t');
                // Skips entries with no tab, and entries whose tab is the first character, which
                // would leave an empty section.
                if (tab <= 0) { continue; }

                string oldSection = key.Substring(0, tab);
                string oldKey = key.Substring(tab + 1);
                try
                {
                    // Both the section and the key are localized, and the key is looked up in the
                    // context of its old section name.
                    result.Add(ConfigLocalization.Section(oldSection) + "\t" + ConfigLocalization.Key(oldSection, oldKey));
                }
                catch
                {
                    // If localization throws, the raw registered id is used as-is; it matches only
                    // if the entry's current names are unchanged.
                    result.Add(key);
                }
            }
            return result;
        }


        // ── Awake ────────────────────────────────────────────────────────────

        private void Awake()
        {
            // Assigned first, because migration and every TryPatch call below log through it.
            Log = Logger;

            // 记录本次启动前配置文件是否已存在（首次安装不做迁移）。
            bool hadConfigFile = false;
            // Checked before the config is initialized so it reflects whether a .cfg existed on
            // disk at startup; a failed check counts as a fresh install.
            try
            {
                hadConfigFile = Config != null
                    && !string.IsNullOrEmpty(Config.ConfigFilePath)
                    && File.Exists(Config.ConfigFilePath);
            }
            catch { }

            // Entries must be bound before migration runs, since migration walks config.Keys and
            // reads their defaults.
            ModConfig.Initialize(Config);
            MigrateConfigDefaults(Config, hadConfigFile);

            // 挂载管理组件
            gameObject.AddComponent<HostClassManager>();

            // 迈尔斯残魂本机端子系统
            gameObject.AddComponent<RollOfTheScout.Shared.MilesSoulLocal>()
                .Configure(
                    msg => Log.LogInfo("[RollOfTheScout] " + msg),
                    msg => Log.LogWarning("[RollOfTheScout] " + msg));

            // Harmony 补丁
            _harmony = new Harmony(Guid);
            // Published statically once created, before any patch is applied.
            HarmonyInstance = _harmony;

            // 篝火点燃
            var lightMethod = AccessTools.Method(typeof(Campfire), "Light_Rpc");
            // AccessTools.Method returns null if the method is absent; TryPatch then logs a skip
            // instead of throwing.
            TryPatch("Campfire.Light_Rpc", lightMethod, null,
                AccessTools.Method(typeof(CampfireLightPatch), nameof(CampfireLightPatch.Postfix)));

            // 箱子开出物
            var chestSpawnMethod = AccessTools.Method(typeof(RespawnChest), "SpawnItems",
                new Type[] { typeof(List<Transform>) });
            // Selects the overload that takes a single List<Transform>; any other overload is not
            // patched.
            TryPatch("RespawnChest.SpawnItems", chestSpawnMethod,
                AccessTools.Method(typeof(RespawnChestPatch), nameof(RespawnChestPatch.Prefix)), null);

            // 复活
            var reviveMethod = ResolveMethod(typeof(Character), "ReviveCharacter", typeof(bool));
            // ResolveMethod prefers an overload whose first parameter is bool, and otherwise falls
            // back to the first method with that name.
            TryPatch("Character.ReviveCharacter (复活继承·确定性通道)", reviveMethod,
                AccessTools.Method(typeof(ReviveCharacterPatch), nameof(ReviveCharacterPatch.Prefix)),
                AccessTools.Method(typeof(ReviveCharacterPatch), nameof(ReviveCharacterPatch.Postfix)));

            // 背人状态自愈
            var carryUpdate = AccessTools.Method(typeof(CharacterCarrying), "Update");
            // A postfix on a per-frame Update runs every frame the original does.
            TryPatch("CharacterCarrying.Update (背人状态自愈)", carryUpdate, null,
                AccessTools.Method(typeof(CarryReleaseWatchdogPatch), nameof(CarryReleaseWatchdogPatch.Postfix)));

            // 拾取拦截
            var addItemMethod = AccessTools.Method(typeof(Player), "AddItem");
            // Each TryPatch on the same target adds one more prefix. With default priority,
            // Harmony runs them in the order they were added, so the order of these calls is the
            // order the prefixes run.
            TryPatch("Player.AddItem", addItemMethod,
                AccessTools.Method(typeof(AssassinPickupPatch), nameof(AssassinPickupPatch.Prefix)), null);
            // Shares the resolved AddItem target with the call above.
            TryPatch("Player.AddItem (野人·知识污染)", addItemMethod,
                AccessTools.Method(typeof(SavagePickupPatch), nameof(SavagePickupPatch.Prefix)), null);
            TryPatch("Player.AddItem (死灵法师·骸骨·魔盒变书)", addItemMethod,
                AccessTools.Method(typeof(NecromancerPickupPatch), nameof(NecromancerPickupPatch.Prefix)), null);

            // 程序员·溢出
            var addStaminaMethod = ResolveMethod(typeof(Character), "AddExtraStamina", typeof(float));
            // Prefers an overload whose first parameter is float.
            TryPatch("Character.AddExtraStamina (程序员·溢出)", addStaminaMethod,
                AccessTools.Method(typeof(ProgrammerOverflowPatch), nameof(ProgrammerOverflowPatch.Prefix)), null);

            // 拾取请求（Item.RequestPickup 存在多个重载，按「首参为 PhotonView 的那一个」解析）
            var pickupMethod = ResolveItemRequestPickup();
            // Every RequestPickup prefix depends on this single resolution; if it fails, none of
            // them are applied and only one warning is logged.
            if (pickupMethod != null)
            {
                TryPatch("Item.RequestPickup", pickupMethod,
                    AccessTools.Method(typeof(PandoraPickupPatch), nameof(PandoraPickupPatch.Prefix)), null);
                // 圣人·完美主义
                TryPatch("Item.RequestPickup (圣人·完美主义)", pickupMethod,
                    AccessTools.Method(typeof(SaintPickupPatch), nameof(SaintPickupPatch.Prefix)), null);
                // 挑战者·不屑
                TryPatch("Item.RequestPickup (挑战者·不屑)", pickupMethod,
                    AccessTools.Method(typeof(ChallengerDisdainPickupPatch), nameof(ChallengerDisdainPickupPatch.Prefix)), null);
                // 迈尔斯残魂·封印之力
                TryPatch("Item.RequestPickup (迈尔斯残魂·封印之力)", pickupMethod,
                    AccessTools.Method(typeof(MilesPickupPatch), nameof(MilesPickupPatch.Prefix)), null);
                // 区·分解者
                TryPatch("Item.RequestPickup (区·分解者)", pickupMethod,
                    AccessTools.Method(typeof(QuDecomposerPickupPatch), nameof(QuDecomposerPickupPatch.Prefix)), null);
                // 太空人·轻飘飘/飞起来
                TryPatch("Item.RequestPickup (太空人·轻飘飘/飞起来)", pickupMethod,
                    AccessTools.Method(typeof(AstronautPickupPatch), nameof(AstronautPickupPatch.Prefix)), null);
                // 混乱末影人·混乱
                TryPatch("Item.RequestPickup (混乱末影人·混乱)", pickupMethod,
                    AccessTools.Method(typeof(ChaosEndermanPickupPatch), nameof(ChaosEndermanPickupPatch.Prefix)), null);
                // 石像鬼·石化
                TryPatch("Item.RequestPickup (石像鬼·石化)", pickupMethod,
                    AccessTools.Method(typeof(GargoylePickupPatch), nameof(GargoylePickupPatch.Prefix)), null);
                // 炼金术士·等价交换/能量汲取
                TryPatch("Item.RequestPickup (炼金术士·等价交换/能量汲取)", pickupMethod,
                    AccessTools.Method(typeof(AlchemistPickupPatch), nameof(AlchemistPickupPatch.Prefix)), null);
                // 捣蛋鬼·拾取变糖
                TryPatch("Item.RequestPickup (捣蛋鬼·拾取变糖)", pickupMethod,
                    AccessTools.Method(typeof(TricksterPickupPatch), nameof(TricksterPickupPatch.Prefix)), null);
            }
            else
            {
                // The warning names only the first effect, but every prefix in the block above is
                // skipped.
                Log.LogWarning("[RollOfTheScout] 未找到 Item.RequestPickup，潘多拉·拾取效果将不可用。");
            }

            // 混乱末影人·末影：丢/扔清除
            var thrownSetMethod = AccessTools.Method(typeof(Item), "RPC_SetThrownData");
            // A missing method skips only this one prefix.
            if (thrownSetMethod != null)
            {
                TryPatch("Item.RPC_SetThrownData (混乱末影人·末影)", thrownSetMethod,
                    AccessTools.Method(typeof(ChaosEndermanDropClearPatch), nameof(ChaosEndermanDropClearPatch.Prefix)), null);
            }
            else
            {
                Log.LogWarning("[RollOfTheScout] 未找到 Item.RPC_SetThrownData，混乱末影人·末影的「丢弃清除」效果将不生效。");
            }
            // 食用拦截：转职 + 野人·野性未泯 + 待皓·模因污染 + 太空食品 + 榔王 + 混乱末影人末影 + 捣蛋鬼蛀牙
            var consumeMethod = ResolveItemConsume();
            // The Consume prefixes, like the pickup ones, all attach to one resolved overload and
            // run in registration order.
            if (consumeMethod != null)
            {
                TryPatch("Item.Consume", consumeMethod,
                    AccessTools.Method(typeof(ReclassConsumePatch), nameof(ReclassConsumePatch.Prefix)), null);
                // 野人·野性未泯
                TryPatch("Item.Consume (野人·野性未泯)", consumeMethod,
                    AccessTools.Method(typeof(SavageEatPatch), nameof(SavageEatPatch.Prefix)), null);
                // 待皓·模因污染
                TryPatch("Item.Consume (待皓·模因污染)", consumeMethod,
                    AccessTools.Method(typeof(MemeConsumePatch), nameof(MemeConsumePatch.Prefix)), null);
                // 太空人·太空食品安全
                TryPatch("Item.Consume (太空人·太空食品安全)", consumeMethod,
                    AccessTools.Method(typeof(AstronautEatPatch), nameof(AstronautEatPatch.Prefix)), null);
                // 榔王
                TryPatch("Item.Consume (榔王)", consumeMethod,
                    AccessTools.Method(typeof(LangwangEatPatch), nameof(LangwangEatPatch.Prefix)), null);
                // 混乱末影人·末影
                TryPatch("Item.Consume (混乱末影人·末影)", consumeMethod,
                    AccessTools.Method(typeof(ChaosEndermanEatPatch), nameof(ChaosEndermanEatPatch.Prefix)), null);
                // 捣蛋鬼·蛀牙
                TryPatch("Item.Consume (捣蛋鬼·蛀牙)", consumeMethod,
                    AccessTools.Method(typeof(TricksterEatPatch), nameof(TricksterEatPatch.Prefix)), null);
            }
            else
            {
                // Logged once when the whole block of Consume prefixes is skipped.
                Log.LogWarning("[RollOfTheScout] 未找到 Item.Consume，转职、野人·野性未泯与待皓·模因污染将只依赖 GlobalEvents.OnItemConsumed 兜底通道。");
            }

            // 检查点旗帜着色
            var flagMethod = ResolveMethod(typeof(CheckpointFlag), "SetColor", typeof(Vector3));
            // Prefers the SetColor overload whose first parameter is Vector3.
            TryPatch("CheckpointFlag.SetColor", flagMethod, null,
                AccessTools.Method(typeof(CheckpointFlagPatch), nameof(CheckpointFlagPatch.Postfix)));

            // 表情拦截（插画家）
            var emoteMethod = ResolveMethod(typeof(CharacterAnimations), "RPCA_PlayRemove", typeof(string));
            // Prefers the overload whose first parameter is string.
            TryPatch("CharacterAnimations.RPCA_PlayRemove", emoteMethod, null,
                AccessTools.Method(typeof(EmotePatch), nameof(EmotePatch.Postfix)));

            // 挑战者「不屑」钩挂拦截
            var hookMethod = ResolveMethod(typeof(RescueHook), "RPCA_RescueCharacter", typeof(Photon.Pun.PhotonView));
            // Prefers the overload whose first parameter is PhotonView.
            TryPatch("RescueHook.RPCA_RescueCharacter (挑战者·不屑)", hookMethod, null,
                AccessTools.Method(typeof(ChallengerHookPatch), nameof(ChallengerHookPatch.Postfix)));

            // 法师·天灾兜底
            var tornadoTargetMethod = ResolveMethod(typeof(Tornado), "PickTarget", null);
            // With a null firstParam, ResolveMethod takes the first method named PickTarget,
            // whatever its parameters.
            TryPatch("Tornado.PickTarget (法师·天灾兜底)", tornadoTargetMethod,
                AccessTools.Method(typeof(TornadoPickTargetPatch), nameof(TornadoPickTargetPatch.Prefix)), null);

            // 特级厨师/炊事员·烹饪感知
            var cookingFinishMethod = ResolveMethod(typeof(ItemCooking), "FinishCookingImpl", null);
            // Resolved by name only, like the other calls below that pass null as the parameter
            // type.
            TryPatch("ItemCooking.FinishCookingImpl (特级厨师/炊事员·烹饪感知)", cookingFinishMethod,
                AccessTools.Method(typeof(CookingFinishPatch), nameof(CookingFinishPatch.Prefix)), null);

            // 和平主义者·右键改踢人
            var reachMethod = ResolveMethod(typeof(CharacterGrabbing), "RPCA_StartReaching", null);
            // Adds a postfix only; the original reaching logic still runs first.
            TryPatch("CharacterGrabbing.RPCA_StartReaching (和平主义者·右键改踢人)", reachMethod, null,
                AccessTools.Method(typeof(PacifistReachPatch), nameof(PacifistReachPatch.Postfix)));

            // 自恋狂·防晒喷雾消耗与防晒状态
            var reduceUsesMethod = ResolveMethod(typeof(Action_ReduceUses), "ReduceUsesRPC", null);
            // Adds a postfix that runs after each use is reduced.
            TryPatch("Action_ReduceUses.ReduceUsesRPC (自恋狂·防晒喷雾用完)", reduceUsesMethod, null,
                AccessTools.Method(typeof(SunscreenUsePatch), nameof(SunscreenUsePatch.Postfix)));
            // DeclaredOnly limits the lookup to members declared on Affliction_Sunscreen itself,
            // so an inherited OnApplied that isn't overridden there returns null and is skipped by
            // TryPatch.
            var sunscreenApplyMethod = typeof(Peak.Afflictions.Affliction_Sunscreen).GetMethod(
                "OnApplied", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            TryPatch("Affliction_Sunscreen.OnApplied (自恋狂·精致·获得防晒状态)", sunscreenApplyMethod, null,
                AccessTools.Method(typeof(NarcissistSunscreenStatusPatch), nameof(NarcissistSunscreenStatusPatch.OnAppliedPostfix)));
            // Same lookup rule as OnApplied, applied to Stack.
            var sunscreenStackMethod = typeof(Peak.Afflictions.Affliction_Sunscreen).GetMethod(
                "Stack", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            // Attaches a postfix for when the status is stacked, as opposed to first applied.
            TryPatch("Affliction_Sunscreen.Stack (自恋狂·精致·获得防晒状态·刷新)", sunscreenStackMethod, null,
                AccessTools.Method(typeof(NarcissistSunscreenStatusPatch), nameof(NarcissistSunscreenStatusPatch.StackPostfix)));

            // 乐队成员：乐器拾取 + 演奏
            TryPatch("Player.AddItem (乐队成员·乐器)", addItemMethod,
                AccessTools.Method(typeof(BandPickupPatch), nameof(BandPickupPatch.Prefix)), null);
            // Prefers the overload whose first parameter is int.
            var bugleStartMethod = ResolveMethod(typeof(BugleSFX), "RPC_StartToot", typeof(int));
            TryPatch("BugleSFX.RPC_StartToot (乐队成员·演奏)", bugleStartMethod, null,
                AccessTools.Method(typeof(BandBuglePatch), nameof(BandBuglePatch.StartTootPostfix)));

            // 迈尔斯残魂：童军的盛情
            var milesCloneMethod = ResolveMethod(typeof(Peak.Action_CloneSelectedItem), "RPCA_Shoot", typeof(Vector3));
            // The same RPCA_Shoot target receives two postfixes, one here and one for the local
            // subsystem on the next call.
            TryPatch("Action_CloneSelectedItem.RPCA_Shoot (迈尔斯残魂·童军的盛情)", milesCloneMethod, null,
                AccessTools.Method(typeof(MilesClonePatch), nameof(MilesClonePatch.Postfix)));
            // Added second, so it runs after the postfix above.
            TryPatch("Action_CloneSelectedItem.RPCA_Shoot (残魂本机·童军的盛情)", milesCloneMethod, null,
                AccessTools.Method(typeof(Shared.MilesLocalClonePatch), nameof(Shared.MilesLocalClonePatch.Postfix)));
            // 宝石使用：ToggleGem Prefix+Postfix + 两个 RunAction Prefix+Postfix
            var toggleGemMethod = ResolveMethod(typeof(Peak.AmuletBase), "ToggleGem", null);
            // This call adds both a prefix and a postfix; the local-subsystem pair is attached to
            // the same targets further down.
            TryPatch("AmuletBase.ToggleGem (迈尔斯残魂·宝石使用)", toggleGemMethod,
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.ToggleGemPrefix)),
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.ToggleGemPostfix)));
            // Resolved by name only; the first RunAction found on the type is used.
            var healingMethod = ResolveMethod(typeof(Peak.Action_HealingGem), "RunAction", null);
            // Adds both a prefix and a postfix to the healing gem action.
            TryPatch("Action_HealingGem.RunAction (迈尔斯残魂·童军的毅力)", healingMethod,
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.HealingGemPrefix)),
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.HealingGemPostfix)));
            // Resolved by name only, like the healing gem action.
            var superJumpMethod = ResolveMethod(typeof(Peak.Action_SuperJumpAmulet), "RunAction", null);
            // Adds both a prefix and a postfix to the super jump action.
            TryPatch("Action_SuperJumpAmulet.RunAction (迈尔斯残魂·童军的进取)", superJumpMethod,
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.SuperJumpAmuletPrefix)),
                AccessTools.Method(typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.SuperJumpAmuletPostfix)));
            // 同一组方法再挂本机子系统补丁
            TryPatch("AmuletBase.ToggleGem (残魂本机·宝石使用)", toggleGemMethod,
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.ToggleGemPrefix)),
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.ToggleGemPostfix)));
            // A second prefix and postfix pair on RunAction, registered after the one above.
            TryPatch("Action_HealingGem.RunAction (残魂本机·童军的毅力)", healingMethod,
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.HealingGemPrefix)),
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.HealingGemPostfix)));
            // A second prefix and postfix pair on the super jump RunAction.
            TryPatch("Action_SuperJumpAmulet.RunAction (残魂本机·童军的进取)", superJumpMethod,
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.SuperJumpPrefix)),
                AccessTools.Method(typeof(Shared.MilesLocalGemUsePatch), nameof(Shared.MilesLocalGemUsePatch.SuperJumpPostfix)));
            // 宝石喂食
            var finishCastMethod = ResolveMethod(typeof(Item), "FinishCastSecondary", null);
            // FinishCastSecondary receives two prefix/postfix pairs, this one and the local one
            // just below.
            TryPatch("Item.FinishCastSecondary (迈尔斯残魂·宝石喂食)", finishCastMethod,
                AccessTools.Method(typeof(MilesFeedGemPatch), nameof(MilesFeedGemPatch.Prefix)),
                AccessTools.Method(typeof(MilesFeedGemPatch), nameof(MilesFeedGemPatch.Postfix)));
            // Registered second, so with default priority its prefix runs after the one above.
            TryPatch("Item.FinishCastSecondary (残魂本机·宝石喂食)", finishCastMethod,
                AccessTools.Method(typeof(Shared.MilesLocalFeedPatch), nameof(Shared.MilesLocalFeedPatch.Prefix)),
                AccessTools.Method(typeof(Shared.MilesLocalFeedPatch), nameof(Shared.MilesLocalFeedPatch.Postfix)));
            // 喂食广播（宝石喂食意图）
            var sendFeedMethod = ResolveMethod(typeof(Item), "SendFeedDataRPC", typeof(int));
            // Prefers the overload whose first parameter is int.
            TryPatch("Item.SendFeedDataRPC (迈尔斯残魂·宝石喂食意图)", sendFeedMethod, null,
                AccessTools.Method(typeof(MilesFeedStartPatch), nameof(MilesFeedStartPatch.Postfix)));
            // 宝石激活
            var gemActiveMethod = ResolveMethod(typeof(Peak.AmuletBase), "RPC_GemActiveChanged", typeof(bool));
            // Prefers the overload whose first parameter is bool.
            TryPatch("AmuletBase.RPC_GemActiveChanged (迈尔斯残魂·宝石激活)", gemActiveMethod, null,
                AccessTools.Method(typeof(MilesGemActivePatch), nameof(MilesGemActivePatch.Postfix)));
            // 宝石首拾
            TryPatch("Player.AddItem (迈尔斯残魂·宝石首拾)", addItemMethod,
                AccessTools.Method(typeof(MilesAddItemPickupPatch), nameof(MilesAddItemPickupPatch.Prefix)), null);

            // 炮手·火力
            var cannonMethod = ResolveMethod(typeof(ScoutCannon), "RPCA_LaunchTarget", typeof(int));
            // Prefers the overload whose first parameter is int.
            TryPatch("ScoutCannon.RPCA_LaunchTarget (炮手·火力)", cannonMethod, null,
                AccessTools.Method(typeof(GunnerCannonPatch), nameof(GunnerCannonPatch.Postfix)));

            // 童军·开行李箱
            var luggageMethod = ResolveMethod(typeof(Luggage), "OpenLuggageRPC", typeof(bool));
            // Prefers the overload whose first parameter is bool.
            TryPatch("Luggage.OpenLuggageRPC (童军·开箱)", luggageMethod, null,
                AccessTools.Method(typeof(ScoutLuggagePatch), nameof(ScoutLuggagePatch.Postfix)));

            // 名牌职业前缀
            var playerNamesMethod = ResolveMethod(typeof(UIPlayerNames), "UpdateName", typeof(int));
            // Prefers the overload whose first parameter is int.
            TryPatch("UIPlayerNames.UpdateName (头顶职业前缀)", playerNamesMethod, null,
                AccessTools.Method(typeof(DisplayNamePatch), nameof(DisplayNamePatch.Postfix)));
            // The callback returns the local class name for an actor only when the name-prefix
            // setting is on and the HostClassManager instance exists; otherwise it returns an
            // empty string.
            PeakOverheadCompat.ThirdPartyOverheadNameCompat.Initialize(
                actor => ModConfig.General.NamePrefix.Value && HostClassManager.Instance != null
                    ? HostClassManager.Instance.GetLocalClassNameByActor(actor)
                    : string.Empty,
                msg => Log.LogWarning(msg));

            // Reached whether or not individual patches succeeded; per-patch outcomes are logged
            // by TryPatch.
            Log.LogInfo("[RollOfTheScout] 已加载。仅主机（房主）需要安装本模组。");
        }

        /// <summary>按名称+首参类型解析方法，找不到则退回仅按名称匹配的第一个方法；
        /// firstParam 为 null 时直接返回第一个同名方法。</summary>
        private static MethodInfo ResolveMethod(Type type, string name, Type firstParam)
        {
            // Holds the first method with the right name, used when no overload has the requested
            // first parameter type.
            MethodInfo fallback = null;
            foreach (MethodInfo m in type.GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                if (m.Name != name) { continue; }
                // With a null firstParam, the first name match in reflection order is returned
                // immediately.
                if (firstParam == null) { return m; }
                ParameterInfo[] ps = m.GetParameters();
                // A parameterless overload can never match here; it can only be the fallback.
                if (ps.Length >= 1 && ps[0].ParameterType == firstParam) { return m; }
                if (fallback == null) { fallback = m; }
            }
            // Null when the type has no method with that name at all.
            return fallback;
        }

        /// <summary>解析 Item.Consume：优先首参为 int 的重载，否则退回同名任一重载。</summary>
        private static MethodInfo ResolveItemConsume()
        {
            // Same search rule as ResolveMethod, fixed to Item.Consume with int as the preferred
            // first parameter.
            MethodInfo fallback = null;
            foreach (MethodInfo m in typeof(Item).GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                if (m.Name != "Consume") { continue; }
                ParameterInfo[] ps = m.GetParameters();
                // An int-first overload is returned as soon as it is found, even if a fallback was
                // already recorded.
                if (ps.Length >= 1 && ps[0].ParameterType == typeof(int)) { return m; }
                if (fallback == null) { fallback = m; }
            }
            // Any other Consume overload is used only when no int-first one exists; null if there
            // is none.
            return fallback;
        }

        /// <summary>「发起拾取请求」是 Item.RequestPickup 的多重载入口：按首参为
        /// PhotonView 的形状解析，找不到时退回同名任一重载。</summary>
        private static MethodInfo ResolveItemRequestPickup()
        {
            // Same search rule, fixed to Item.RequestPickup with PhotonView as the preferred first
            // parameter.
            MethodInfo fallback = null;
            foreach (MethodInfo m in typeof(Item).GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                if (m.Name != "RequestPickup") { continue; }
                ParameterInfo[] ps = m.GetParameters();
                // A PhotonView-first overload wins over any earlier fallback.
                if (ps.Length >= 1 && ps[0].ParameterType == typeof(Photon.Pun.PhotonView)) { return m; }
                if (fallback == null) { fallback = m; }
            }
            // Null here makes Awake skip every RequestPickup prefix.
            return fallback;
        }

        /// <summary>
        /// Wraps every patch in Awake: a null target is logged and skipped, and a Harmony failure
        /// is logged as an error, so a single bad hook doesn't stop the rest from loading.
        /// </summary>
        private void TryPatch(string label, MethodBase target, MethodInfo prefix = null, MethodInfo postfix = null)
        {
            if (target == null)
            {
                // A null target is logged as a warning here, not as an error.
                Log.LogWarning($"[RollOfTheScout] 未找到目标方法，跳过补丁：{label}（游戏版本可能不兼容）");
                return;
            }
            try
            {
                // Only the hooks that were supplied are passed; a null prefix or postfix means
                // Harmony attaches only the other one.
                HarmonyMethod pre  = prefix  != null ? new HarmonyMethod(prefix)  : null;
                HarmonyMethod post = postfix != null ? new HarmonyMethod(postfix) : null;
                // Uses the instance field, so this must not be called before _harmony is created
                // in Awake.
                _harmony.Patch(target, prefix: pre, postfix: post);
                Log.LogInfo($"[RollOfTheScout] 补丁成功：{label}");
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the target keeps its original behavior for this
                // hook.
                Log.LogError($"[RollOfTheScout] 补丁失败：{label} → {ex.Message}");
            }
        }
    }
}
