/*
 * Checks plugin startup: the number of Harmony patches owned by this plugin, and which user
 * settings MigrateConfigDefaults resets. Each migration case builds a temporary config with
 * optional side files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using RollOfTheScout.Config;
using Xunit;

namespace RollOfTheScout.Tests
{
    public class PluginTests
    {
        [Fact]
        public void AwakePatchesEveryHook()
        {
            // Reading Host.Plugin makes sure the plugin exists, so its patches are in place before
            // they are counted.
            _ = Host.Plugin;
            // Only prefixes and postfixes owned by Plugin.Guid are counted.
            int patches = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .Sum(info => info.Prefixes.Concat(info.Postfixes).Count(p => p.owner == Plugin.Guid));
            Assert.Equal(62 + 1, patches); // Awake's hooks and OverheadNames.NameTag.SetName
        }

        // The user set 卷轴-发放间隔 (in every batch), 集体-半径 (first batch only) and 职业前缀 (none) to 5, 5, false.
        private static string Migrate(bool hadConfigFile, string rev, string snapshotVersion = null, string oldScrollDefault = null)
        {
            _ = Host.Plugin;
            string path = Path.Combine(Directory.CreateTempSubdirectory("rots").FullName, "test.cfg");
            File.WriteAllText(path, "[法师 | Mage]\n卷轴-发放间隔 | ScrollInterval = 5\n[童军 | Scout]\n集体-半径 | TeamRadius = 5\n"
                + "[通用 | General]\n职业前缀 | NamePrefix = false\n");
            // The .rev file and the .defaults snapshot are each written only when their argument
            // is given.
            if (rev != null) { File.WriteAllText(path + ".rev", rev); }
            if (snapshotVersion != null)
            {
                // A snapshot line holds section, key and the Base64 of the UTF-8 value, separated
                // by tabs, after a version header.
                string Line(string key, string value) => key + "\t" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "\n";
                File.WriteAllText(path + ".defaults", "#version\t" + snapshotVersion + "\n"
                    + Line("法师 | Mage\t卷轴-发放间隔 | ScrollInterval", oldScrollDefault) + Line("童军 | Scout\t集体-半径 | TeamRadius", "10"));
            }
            var config = new ConfigFile(path, true);
            // ModConfig is shared static state, so the finally block binds it back to the plugin's
            // own config.
            try
            {
                ModConfig.Initialize(config);
                typeof(Plugin).GetMethod("MigrateConfigDefaults", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Host.Plugin, new object[] { config, hadConfigFile });
                return $"{ModConfig.Mage.ScrollInterval.Value} {ModConfig.Scout.TeamRadius.Value} {ModConfig.General.NamePrefix.Value}";
            }
            finally { ModConfig.Initialize(Host.Plugin.Config); }
        }

        [Fact]
        public void MigrationResetsOnlyChangedDefaults()
        {
            // A snapshot whose scroll default differs resets only that entry to 90, an unknown or
            // missing revision resets both entries, and the name prefix is kept in every case.
            Assert.Equal("5 5 False", Migrate(false, null));
            Assert.Equal("90 5 False", Migrate(true, null, "1.1.0", "60"));
            Assert.Equal("5 5 False", Migrate(true, null, "1.2.0", "60"));
            Assert.Equal("90 5 False", Migrate(true, "2026-11-02-trickster-1"));
            Assert.Equal("90 10 False", Migrate(true, "2026-09-01-unknown"));
            Assert.Equal("90 10 False", Migrate(true, null));
            Assert.Equal("5 5 False", Migrate(true, "1.2.0"));
        }
    }
}
