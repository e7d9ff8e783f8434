/*
 * Prefixes on item consumption that react to the eater's class, found by actor number through
 * ByActor. ByActor returns null for unknown actors, which Is treats as having no class. These
 * patches also act on what the pickup patches set: 混乱末影人 marks and items named Candy.
 */
using RollOfTheScout.Config;
using static RollOfTheScout.HostClassManager;

namespace RollOfTheScout.Patches
{
    // Item.Consume 前缀：consumerActor 即进食者
    public static class SavageEatPatch
    {
        public static void Prefix(int consumerActor)
        {
            Character c = ByActor(consumerActor);
            // The negative amount lowers hunger.
            if (Is(c, "野人")) { c.AddStatus("Hunger", -0.1f); }
        }
    }

    public static class MemeConsumePatch
    {
        public static void Prefix(int consumerActor)
        {
            Character c = ByActor(consumerActor);
            if (!Is(c, "待皓")) { return; }
            // Every other living character gets 0.05 drowsiness each time a 待皓 eats.
            foreach (Character o in Others(c)) { o.AddStatus("Drowsy", 0.05f); }
        }
    }

    public static class AstronautEatPatch
    {
        public static void Prefix(int consumerActor)
        {
            Character c = ByActor(consumerActor);
            if (Is(c, "太空人")) { c.AddStatus("Poison", ModConfig.Astronaut.SpaceFoodPoison.Value); }
        }
    }

    public static class LangwangEatPatch
    {
        public static void Prefix(int consumerActor)
        {
            // Records the eater so the next 榔王 interval check skips the drowsy penalty.
            if (Is(ByActor(consumerActor), "榔王")) { Instance.LangwangAte.Add(consumerActor); }
        }
    }

    public static class ChaosEndermanDropClearPatch
    {
        /// <summary>
        /// Forgets this item's mark, so a later consume of it no longer teleports anyone.
        /// </summary>
        public static void Prefix(Item __instance) => ChaosEndermanPickupPatch.Marked.Remove(__instance);
    }

    public static class ChaosEndermanEatPatch
    {
        public static void Prefix(Item __instance, int consumerActor)
        {
            Character c = ByActor(consumerActor);
            if (!ChaosEndermanPickupPatch.Marked.Contains(__instance) || c == null) { return; }
            Character other = RandomOther(c);
            // Unlike the swap at pickup, only the eater moves, onto the position of a random other
            // living character.
            if (other != null) { c.transform.position = other.transform.position; }
        }
    }

    public static class TricksterEatPatch
    {
        public static void Prefix(Item __instance, int consumerActor)
        {
            // Applies to any item named Candy, whoever eats it. That includes items renamed by
            // TricksterPickupPatch and those spawned by the 捣蛋鬼 timer.
            if (__instance.name == "Candy") { ByActor(consumerActor)?.AddStatus("Injury", 0.05f); }
        }
    }
}
