/*
 * Keeps the host's map from actor number to class id and drives the per-frame and interval effects
 * of each class. Awake publishes the single Instance that the static helpers and every Harmony
 * patch go through; without it, Is always returns false. Update first gives any living character
 * without a class a random one, then applies continuous drains scaled by deltaTime, then runs
 * interval effects timed by Due. The static helpers filter Character.AllCharacters afresh on each
 * call and skip dead characters, except ByActor, which searches all of them.
 */
using System.Collections.Generic;
using System.Linq;
using RollOfTheScout.Config;
using UnityEngine;

namespace RollOfTheScout
{
    // 主机端职业管理：分配、重抽与定时效果
    public class HostClassManager : MonoBehaviour
    {
        public static HostClassManager Instance;

        /// <summary>
        /// RandomClass and the reclass item draw uniformly from these ids. Ids checked by the
        /// patches must match these strings exactly.
        /// </summary>
        public static readonly string[] ClassIds =
        {
            "刺客", "野人", "死灵法师", "程序员", "潘多拉", "圣人", "挑战者", "区", "太空人",
            "混乱末影人", "石像鬼", "炼金术士", "捣蛋鬼", "待皓", "榔王", "插画家", "法师", "特级厨师",
            "炊事员", "和平主义者", "自恋狂", "乐队成员", "炮手", "童军", "残魂", "M", "救火队员",
        };

        /// <summary>
        /// Keyed by Character.Actor. Entries are overwritten on reassignment and never removed
        /// here.
        /// </summary>
        private readonly Dictionary<int, string> classes = new Dictionary<int, string>();
        /// <summary>
        /// Stores the last firing time per section name; only Due reads or writes it.
        /// </summary>
        private readonly Dictionary<string, float> lastFired = new Dictionary<string, float>();
        /// <summary>
        /// Set in Awake, this is every timer's first reference point.
        /// </summary>
        private float started;
        // 上次检查以来吃过东西的榔王
        internal readonly HashSet<int> LangwangAte = new HashSet<int>();

        private void Awake()
        {
            Instance = this;
            started = Time.time;
        }

        /// <summary>
        /// Returns null both for a null character and for a character with no assignment.
        /// </summary>
        public string GetClass(Character c) => c != null && classes.TryGetValue(c.Actor, out string id) ? id : null;

        public void Assign(Character c, string id)
        {
            // The 太空人 bonus is granted on every assignment, including a campfire reroll or a
            // revive that reassigns the same id.
            classes[c.Actor] = id;
            if (id == "太空人") { c.AddExtraStamina(ModConfig.Astronaut.NasaExtraStamina.Value); }
        }

        public void RollAll()
        {
            // ToList takes a snapshot of the living characters before any assignment happens.
            foreach (Character c in Character.AllCharacters.Where(c => !c.dead).ToList()) { Assign(c, RandomClass()); }
        }

        /// <summary>
        /// Returns an empty string instead of null for unknown actors; callers test the result with
        /// IsNullOrEmpty.
        /// </summary>
        public string GetLocalClassNameByActor(int actor) => classes.TryGetValue(actor, out string id) ? id : "";

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so every index from 0 to 26 can
        /// be picked.
        /// </summary>
        private static string RandomClass() => ClassIds[Random.Range(0, ClassIds.Length)];

        private void Update()
        {
            // Catches any living character that is still unassigned, so a newly present character
            // gets a class within one frame.
            foreach (Character c in Character.AllCharacters.Where(c => !c.dead && GetClass(c) == null).ToList())
            {
                Assign(c, RandomClass());
            }

            // An M loses stamina only while every status value is 0 or below. At the default of
            // 0.01 per second, that is 0.6 over a minute.
            foreach (Character m in Of("M").Where(m => !m.statuses.Values.Any(v => v > 0f)))
            {
                m.stamina -= ModConfig.M.EnjoyNoStatusDrain.Value * Time.deltaTime;
            }
            foreach (Character f in Of("救火队员").Where(f => f.GetComponent<CharacterCarrying>()?.carriedPlayer != null))
            {
                f.AddExtraStamina(ModConfig.Firefighter.RescueExtraStamina.Value * Time.deltaTime);
            }
            // Due is evaluated first, so the firefighter timer restarts at every interval even
            // when nobody is dead. Petrify only lands if a dead character exists at that moment.
            if (Due("救火队员", ModConfig.Firefighter.DutyCooldown.Value) && Character.AllCharacters.Any(c => c.dead))
            {
                foreach (Character f in Of("救火队员")) { f.AddStatus("Petrified", ModConfig.Firefighter.DutyPetrify.Value); }
            }
            if (Due("法师", ModConfig.Mage.ScrollInterval.Value))
            {
                foreach (Character mage in Of("法师"))
                {
                    // Every other living character receives the scroll curse once per mage per
                    // interval, so two mages double it.
                    foreach (Character o in Others(mage)) { o.AddStatus("Curse", ModConfig.Mage.ScrollSkullCurse.Value); }
                    mage.AddStatus("Curse", ModConfig.Mage.SacrificeSelfCurse.Value);
                }
            }
            if (Due("榔王", ModConfig.Langwang.AddictionCheckInterval.Value))
            {
                // Only 榔王 whose actor was not recorded by LangwangEatPatch since the last check
                // become drowsy. Clearing the set afterwards starts the next window empty.
                foreach (Character l in Of("榔王").Where(l => !LangwangAte.Contains(l.Actor)))
                {
                    l.AddStatus("Drowsy", ModConfig.Langwang.AddictionDrowsy.Value);
                }
                LangwangAte.Clear();
            }
            if (Due("捣蛋鬼", ModConfig.Trickster.CandyInterval.Value))
            {
                foreach (Character t in Of("捣蛋鬼"))
                {
                    Character o = RandomOther(t);
                    // Candy is spawned at the recipient's position and added to their player. No
                    // candy is given when the 捣蛋鬼 is the only living character.
                    o?.player.AddItem(Spawn("Candy", o.transform.position));
                }
            }
        }

        // 每节一个计时器，首次在启动后一个间隔触发
        private bool Due(string section, float interval)
        {
            // Example with the default 90 s interval and Awake at time 5: at 94 the gap is 89, so
            // it returns false; at 95 it fires and stores 95, so the next firing comes at 185 or
            // later.
            float last = lastFired.TryGetValue(section, out float t) ? t : started;
            if (Time.time - last < interval) { return false; }
            lastFired[section] = Time.time;
            return true;
        }

        // ── 补丁共用 ──
        internal static bool Is(Character c, string id) => Instance != null && id == Instance.GetClass(c);

        internal static List<Character> Of(string id) => Character.AllCharacters.Where(c => !c.dead && Is(c, id)).ToList();

        internal static List<Character> Others(Character c) => Character.AllCharacters.Where(o => o != c && !o.dead).ToList();

        internal static Character RandomOther(Character c)
        {
            List<Character> others = Others(c);
            return others.Count == 0 ? null : others[Random.Range(0, others.Count)];
        }

        /// <summary>
        /// The distance check is inclusive, and a living character standing at the centre is
        /// included too.
        /// </summary>
        internal static List<Character> Near(Vector3 position, float radius) =>
            Character.AllCharacters.Where(c => !c.dead && Vector3.Distance(c.transform.position, position) <= radius).ToList();

        /// <summary>
        /// Searches every character, including dead ones, and returns null when no actor matches.
        /// </summary>
        internal static Character ByActor(int actor) => Character.AllCharacters.Find(c => c.Actor == actor);

        /// <summary>
        /// Returns null when the component has no Item or the item has no holder.
        /// </summary>
        internal static Character Holder(Component c) => c.GetComponent<Item>()?.holderCharacter;

        /// <summary>
        /// Creates a new GameObject carrying only an Item component at the given position. Callers
        /// then add it to a player or to a spawn list.
        /// </summary>
        internal static Item Spawn(string name, Vector3 position)
        {
            Item item = new GameObject(name).AddComponent<Item>();
            item.transform.position = position;
            return item;
        }
    }
}
