// Stand-in for the game's own types (global namespace, Peak, Peak.Afflictions): each does only its plain
// effect on scouts, items and statuses; no physics, rendering or networking.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Scouts add themselves to a shared static list when they awake, and lookups by actor match the
/// owner number on each scout's PhotonView. Statuses live in a per-scout dictionary: a missing
/// status reads as zero, and AddStatus clamps the sum to 0..1. Picking up an item adds its weight
/// to the Weight status. Consuming an item takes 0.1 Hunger from the consumer and drops the item
/// from its holder's list once uses reach zero. Feeding needs SendFeedDataRPC before
/// FinishCastSecondary, which consumes for the stored actor.
/// </summary>
public class Character : MonoBehaviour
{
    public static List<Character> AllCharacters = new List<Character>();
    public static Character localCharacter;
    public string characterName;
    public float stamina = 1f;
    public float extraStamina;
    public bool dead;
    public Dictionary<string, float> statuses = new Dictionary<string, float>();

    public int Actor => GetComponent<PhotonView>().OwnerActorNr;
    public Player player => GetComponent<Player>();

    private void Awake() => AllCharacters.Add(this);

    internal static Character ByActor(int actor) => AllCharacters.Find(c => c.Actor == actor);

    public float GetStatus(string s) => statuses.TryGetValue(s, out float v) ? v : 0f;

    public void AddStatus(string s, float amount) => statuses[s] = Math.Clamp(GetStatus(s) + amount, 0f, 1f);

    public void ReviveCharacter(bool clearStatuses)
    {
        dead = false;
        extraStamina = 0f;
        if (clearStatuses) { statuses.Clear(); }
    }

    public void AddExtraStamina(float add) => extraStamina = Math.Clamp(extraStamina + add, 0f, 1f);
}

public class Player : MonoBehaviour
{
    public List<Item> items = new List<Item>();
    public Character character => GetComponent<Character>();

    public bool AddItem(Item item)
    {
        items.Add(item);
        item.holderCharacter = character;
        character.AddStatus("Weight", item.weight);
        return true;
    }
}

public class Item : MonoBehaviour
{
    public Character holderCharacter;
    public int uses = 1;
    public int totalUses = 1;
    public float weight = 0.05f;
    private int feedTarget;

    internal static Item Spawn(string name, Vector3 position)
    {
        var item = new GameObject(name).AddComponent<Item>();
        item.transform.position = position;
        return item;
    }

    public void RequestPickup(PhotonView view) => view.GetComponent<Player>().AddItem(this);

    public void RPC_SetThrownData() => holderCharacter?.player.items.Remove(this);

    public void Consume(int consumerActor)
    {
        Character.ByActor(consumerActor).AddStatus("Hunger", -0.1f);
        if (--uses <= 0) { holderCharacter?.player.items.Remove(this); }
    }

    public void SendFeedDataRPC(int targetActor) => feedTarget = targetActor;

    public void FinishCastSecondary() => Consume(feedTarget);
}

public class Campfire : MonoBehaviour
{
    public bool lit;
    public void Light_Rpc() => lit = true;
}

public class RespawnChest : MonoBehaviour
{
    public List<Item> spawnedItems = new List<Item>();

    public void SpawnItems(List<Transform> spawnSpots)
    {
        foreach (Transform spot in spawnSpots) { spawnedItems.Add(Item.Spawn("Marshmallow", spot.position)); }
    }
}

public class CharacterCarrying : MonoBehaviour
{
    public Character carriedPlayer;
    private void Update() { }
}

public class CheckpointFlag : MonoBehaviour
{
    public Vector3 color;
    public void SetColor(Vector3 color) => this.color = color;
}

public class CharacterAnimations : MonoBehaviour
{
    public string emote;
    public void RPCA_PlayRemove(string emoteName) => emote = emoteName;
}

public class RescueHook : MonoBehaviour
{
    public Character rescuing;
    public void RPCA_RescueCharacter(PhotonView view) => rescuing = view.GetComponent<Character>();
}

public class Tornado : MonoBehaviour
{
    public Character target;
    public void PickTarget() => target = Character.AllCharacters.Find(c => !c.dead);
}

public class ItemCooking : MonoBehaviour
{
    public int timesCooked;
    public void FinishCookingImpl() => timesCooked++;
}

public class CharacterGrabbing : MonoBehaviour
{
    public bool isReaching;
    public void RPCA_StartReaching() => isReaching = true;
}

public class Action_ReduceUses : MonoBehaviour
{
    public void ReduceUsesRPC() => GetComponent<Item>().uses--;
}

public class BugleSFX : MonoBehaviour
{
    public int clip;
    public void RPC_StartToot(int clip) => this.clip = clip;
}

public class ScoutCannon : MonoBehaviour
{
    public Vector3 launchVector = new Vector3(0f, 10f, 10f);
    public void RPCA_LaunchTarget(int targetActor) => Character.ByActor(targetActor).transform.position += launchVector;
}

public class Luggage : MonoBehaviour
{
    public List<Item> spawnedItems = new List<Item>();

    public void OpenLuggageRPC(bool spawnItems)
    {
        if (spawnItems) { spawnedItems.Add(Item.Spawn("Granola", transform.position)); }
    }
}

public class UIPlayerNames : MonoBehaviour
{
    public Dictionary<int, string> shown = new Dictionary<int, string>();
    public void UpdateName(int actor) => shown[actor] = Character.ByActor(actor).characterName;
}

namespace Peak
{
    public class AmuletBase : MonoBehaviour
    {
        public bool gemActive;
        public void ToggleGem() => RPC_GemActiveChanged(!gemActive);
        public void RPC_GemActiveChanged(bool active) => gemActive = active;
    }

    public class Action_HealingGem : MonoBehaviour
    {
        public void RunAction() => GetComponent<Item>().holderCharacter.AddStatus("Injury", -0.2f);
    }

    public class Action_SuperJumpAmulet : MonoBehaviour
    {
        public void RunAction() => GetComponent<Item>().holderCharacter.transform.position += new Vector3(0f, 5f, 0f);
    }

    public class Action_CloneSelectedItem : MonoBehaviour
    {
        public Item selected;
        public void RPCA_Shoot(Vector3 position) => Item.Spawn(selected.name, position);
    }
}

namespace Peak.Afflictions
{
    public class Affliction_Sunscreen
    {
        public Character character;
        public void OnApplied() { }
        public void Stack(Affliction_Sunscreen other) { }
    }
}
