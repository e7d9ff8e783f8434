/*
 * Holds the mod's tunable values as BepInEx config entries, grouped into nested static classes
 * with one class per config section, and binds them all in Initialize. Every entry stays null
 * until Initialize has run, so reading any .Value earlier throws NullReferenceException.
 * Initialize routes each section and key through ConfigLocalization, so the config file shows
 * bilingual names while the code passes only the Chinese ones.
 */
using BepInEx.Configuration;

namespace RollOfTheScout.Config
{
    public static class ModConfig
    {
        public static class General { public static ConfigEntry<bool> NamePrefix; }
        public static class M { public static ConfigEntry<float> EnjoyNoStatusDrain; }
        public static class MilesSoul { public static ConfigEntry<float> SealPowerClientJudgeCooldown; }
        public static class Mage { public static ConfigEntry<float> BacklashCurse, ScrollInterval, ScrollSkullCurse, SacrificeSelfCurse; }
        public static class Pacifist { public static ConfigEntry<float> KickHitStamina, KickMissStamina; }
        public static class Firefighter { public static ConfigEntry<float> RescueExtraStamina, DutyCooldown, DutyPetrify; }
        public static class Langwang { public static ConfigEntry<float> AddictionCheckInterval, AddictionDrowsy; }
        public static class Astronaut { public static ConfigEntry<float> NasaExtraStamina, SpaceFoodPoison; }
        /// <summary>
        /// The cooking patch uses GasPoisonEveryN as a modulo divisor, so it must stay positive. A
        /// value of 0 makes that count throw DivideByZeroException.
        /// </summary>
        public static class MasterChef { public static ConfigEntry<int> GasPoisonEveryN; }
        public static class Scout { public static ConfigEntry<float> TeamRadius; }
        public static class Trickster { public static ConfigEntry<float> CandyInterval; }
        public static class Alchemist
        {
            public static ConfigEntry<float> EquivalentExchangeNegative;
            /// <summary>
            /// The same divisor rule applies here: the alchemist pickup count is taken modulo this
            /// value, so it must be above zero.
            /// </summary>
            public static ConfigEntry<int> EnergyDrainEveryN;
        }

        /// <summary>
        /// This must run before any patch or HostClassManager reads a value. An unknown section or
        /// key throws KeyNotFoundException here from ConfigLocalization, and the remaining bindings
        /// are skipped.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            // This local helper lets each call name the Chinese section and key only once.
            // config.Bind receives the "中文 | English" forms and returns the entry, which holds any
            // value already saved in the file rather than the default.
            ConfigEntry<T> Bind<T>(string section, string key, T value, string description) =>
                config.Bind(ConfigLocalization.Section(section), ConfigLocalization.Key(section, key), value, description);

            General.NamePrefix = Bind("通用", "职业前缀", true, "名字前显示职业");
            M.EnjoyNoStatusDrain = Bind("M", "享受-无状态扣除", 0.01f, "无任何状态时每秒扣除的体力");
            MilesSoul.SealPowerClientJudgeCooldown = Bind("残魂", "封印之力-客机判定冷却", 1f, "本机能力判定的冷却（秒）");
            Mage.BacklashCurse = Bind("法师", "反噬-诅咒", 0.1f, "被龙卷风选中时的诅咒");
            // Interval values are in seconds. HostClassManager reads them on every Update, so a
            // changed Value takes effect at the next timer check.
            Mage.ScrollInterval = Bind("法师", "卷轴-发放间隔", 90f, "诅咒卷轴的间隔（秒）");
            Mage.ScrollSkullCurse = Bind("法师", "卷轴-骷髅诅咒", 0.05f, "其他人获得的诅咒");
            Mage.SacrificeSelfCurse = Bind("法师", "献祭-自身诅咒", 0.05f, "法师自身获得的诅咒");
            Pacifist.KickHitStamina = Bind("和平主义者", "和平？-踢中体力", 0.1f, "被踢中者失去的体力");
            Pacifist.KickMissStamina = Bind("和平主义者", "和平？-未中扣体力", 0.05f, "踢空时自身失去的体力");
            Firefighter.RescueExtraStamina = Bind("救火队员", "火线救援-额外体力", 0.02f, "背人时每秒获得的额外体力");
            Firefighter.DutyCooldown = Bind("救火队员", "尽职尽责-冷却", 30f, "有人死亡时石化的间隔（秒）");
            Firefighter.DutyPetrify = Bind("救火队员", "尽职尽责-石化", 0.1f, "每次获得的石化");
            Langwang.AddictionCheckInterval = Bind("榔王", "上瘾-检查间隔", 120f, "检查是否进食的间隔（秒）");
            Langwang.AddictionDrowsy = Bind("榔王", "上瘾-困倦", 0.1f, "未进食时获得的困倦");
            Astronaut.NasaExtraStamina = Bind("太空人", "NASA-额外增加", 0.3f, "获得职业时的额外体力");
            Astronaut.SpaceFoodPoison = Bind("太空人", "太空食品安全-中毒", 0.05f, "每次进食的中毒");
            MasterChef.GasPoisonEveryN = Bind("特级厨师", "煤气中毒-每N次", 3, "每烹饪 N 次中毒一次");
            Scout.TeamRadius = Bind("童军", "集体-半径", 10f, "童军集体效果的半径");
            Trickster.CandyInterval = Bind("捣蛋鬼", "发糖-触发间隔", 60f, "发糖的间隔（秒）");
            Alchemist.EquivalentExchangeNegative = Bind("炼金术士", "等价交换-负面增加", 0.05f, "每次拾取的中毒");
            Alchemist.EnergyDrainEveryN = Bind("炼金术士", "能量汲取-触发次数", 3, "每拾取 N 次汲取一次体力");
        }
    }
}
