/*
 * Provides the shared fixture. A static constructor points the config path at a fresh temporary
 * folder and adds the Plugin to one GameObject, and helpers stage scouts, make items and amulets,
 * pick items up and tick Update. All test classes share this plugin and the static Character
 * lists, so the assembly attribute turns off xUnit's parallel test runs.
 */
using System.IO;
using System.Linq;
using BepInEx;
using Peak;
using Photon.Pun;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RollOfTheScout.Tests
{
    // Loads the plugin once, as the example does, and stages fresh scouts for each test.
    internal static class Host
    {
        public static readonly GameObject Go = new GameObject("BepInEx");
        public static readonly Plugin Plugin;
        private static int lastActor;

        static Host()
        {
            // This must come before AddComponent, because the plugin base constructor builds its
            // ConfigFile from Paths.ConfigPath.
            Paths.ConfigPath = Directory.CreateTempSubdirectory("rots").FullName;
            Plugin = Go.AddComponent<Plugin>();
        }

        public static string ClassOf(Character c) => HostClassManager.Instance.GetClass(c);

        public static Character[] Stage(params string[] classes)
        {
            // Clearing these statics keeps scouts from earlier tests out of the searches and
            // effects.
            Character.AllCharacters.Clear();
            Character.localCharacter = null;
            return classes.Select(id =>
            {
                var go = new GameObject("scout");
                // lastActor only grows, so actor numbers, and the scout names built from them,
                // stay unique across every test.
                go.AddComponent<PhotonView>().OwnerActorNr = ++lastActor;
                var c = go.AddComponent<Character>();
                c.characterName = "Scout" + lastActor;
                go.AddComponent<Player>();
                go.AddComponent<CharacterCarrying>();
                go.AddComponent<CharacterAnimations>();
                go.AddComponent<CharacterGrabbing>();
                // A null id leaves the scout without a class, for the plugin's Update to hand one
                // out.
                if (id != null) { HostClassManager.Instance.Assign(c, id); }
                return c;
            }).ToArray();
        }

        public static Item NewItem(string name, int uses = 1)
        {
            var item = new GameObject(name).AddComponent<Item>();
            item.uses = uses;
            return item;
        }

        public static Item HeldAmulet(Character c)
        {
            Item amulet = NewItem("Amulet");
            amulet.gameObject.AddComponent<AmuletBase>();
            amulet.gameObject.AddComponent<Action_HealingGem>();
            amulet.gameObject.AddComponent<Action_SuperJumpAmulet>();
            amulet.gameObject.AddComponent<Action_CloneSelectedItem>();
            // A null character leaves the amulet unheld, so a test can pick it up itself.
            if (c != null) { c.player.AddItem(amulet); }
            return amulet;
        }

        public static bool Pick(Character c, Item item)
        {
            item.RequestPickup(c.GetComponent<PhotonView>());
            // The stub's AddItem always adds, so a false result means the plugin blocked the
            // pickup.
            return c.player.items.Contains(item);
        }

        public static void Tick(float deltaTime = 0f)
        {
            // deltaTime defaults to 0, so effects that scale with frame time do nothing unless a
            // test passes a value.
            Time.deltaTime = deltaTime;
            Go.SendMessage("Update");
        }
    }
}
