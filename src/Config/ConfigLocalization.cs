/*
 * Builds the bilingual "<Chinese> | <English>" section and key strings used when config entries
 * are bound, from one lookup table keyed by the Chinese section name. Each row holds the English
 * section name at index 0, followed by Chinese and English key names in alternating pairs.
 */
using System.Collections.Generic;

namespace RollOfTheScout.Config
{
    // 配置的双语名称 "<中文> | <English>"：每行为 节中文名 → 节英文名, 键中文名, 键英文名, ...
    public static class ConfigLocalization
    {
        /// <summary>
        /// Row layout example: the 法师 row has "Mage" at 0, "反噬-诅咒" at 1 and "BacklashCurse" at 2.
        /// Chinese keys always sit at odd indexes, each followed by its English name.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>
        {
            ["通用"] = new[] { "General", "职业前缀", "NamePrefix" },
            ["M"] = new[] { "M", "享受-无状态扣除", "EnjoyNoStatusDrain" },
            ["残魂"] = new[] { "MilesSoul", "封印之力-客机判定冷却", "SealPowerClientJudgeCooldown" },
            ["法师"] = new[] { "Mage", "反噬-诅咒", "BacklashCurse", "卷轴-发放间隔", "ScrollInterval",
                "卷轴-骷髅诅咒", "ScrollSkullCurse", "献祭-自身诅咒", "SacrificeSelfCurse" },
            ["和平主义者"] = new[] { "Pacifist", "和平？-踢中体力", "KickHitStamina", "和平？-未中扣体力", "KickMissStamina" },
            ["救火队员"] = new[] { "Firefighter", "火线救援-额外体力", "RescueExtraStamina",
                "尽职尽责-冷却", "DutyCooldown", "尽职尽责-石化", "DutyPetrify" },
            ["榔王"] = new[] { "Langwang", "上瘾-检查间隔", "AddictionCheckInterval", "上瘾-困倦", "AddictionDrowsy" },
            ["太空人"] = new[] { "Astronaut", "NASA-额外增加", "NasaExtraStamina", "太空食品安全-中毒", "SpaceFoodPoison" },
            ["特级厨师"] = new[] { "MasterChef", "煤气中毒-每N次", "GasPoisonEveryN" },
            ["童军"] = new[] { "Scout", "集体-半径", "TeamRadius" },
            ["捣蛋鬼"] = new[] { "Trickster", "发糖-触发间隔", "CandyInterval" },
            ["炼金术士"] = new[] { "Alchemist", "等价交换-负面增加", "EquivalentExchangeNegative",
                "能量汲取-触发次数", "EnergyDrainEveryN" },
        };

        /// <summary>
        /// An unknown section throws KeyNotFoundException from the dictionary indexer. For example,
        /// "法师" gives "法师 | Mage".
        /// </summary>
        public static string Section(string zh) => zh + " | " + Table[zh][0];

        public static string Key(string zhSection, string zhKey)
        {
            string[] row = Table[zhSection];
            // Starting the search at index 1 skips the English section name.
            int i = System.Array.IndexOf(row, zhKey, 1);
            // An even index means the string matched an English name rather than a Chinese key, so
            // it is rejected like a missing one. For "卷轴-发放间隔" in 法师 the index is 3, and the
            // result is "卷轴-发放间隔 | ScrollInterval".
            if (i < 1 || i % 2 == 0) { throw new KeyNotFoundException(zhSection + " / " + zhKey); }
            return zhKey + " | " + row[i + 1];
        }
    }
}
