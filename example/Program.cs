// The host's part only: BepInEx loads the plugin, the game spawns two scouts, lights a campfire
// and updates their name tags.
using System;
using System.IO;
using BepInEx;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;

Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
new GameObject("BepInEx").AddComponent<Plugin>();

string[] names = { "Alice", "Bob" };
for (int i = 0; i < names.Length; i++)
{
    var scout = new GameObject(names[i]);
    scout.AddComponent<PhotonView>().OwnerActorNr = i + 1;
    scout.AddComponent<Character>().characterName = names[i];
    scout.AddComponent<Player>();
    scout.AddComponent<CharacterCarrying>();
    scout.AddComponent<CharacterAnimations>();
    scout.AddComponent<CharacterGrabbing>();
}

new GameObject("Campfire").AddComponent<Campfire>().Light_Rpc();

var nameTags = new GameObject("UIPlayerNames").AddComponent<UIPlayerNames>();
foreach (Character c in Character.AllCharacters)
{
    nameTags.UpdateName(c.Actor);
    Console.WriteLine(nameTags.shown[c.Actor]);
}
