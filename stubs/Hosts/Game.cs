// Stand-in for the game's classes that the plug-in patches and reads. It is not the game: an
// attack takes bait from the character's inventory and sets up one fishing float with it.
using System.Collections.Generic;
using UnityEngine;

public class Character
{
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class HitData
{
}

public class Fish
{
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;

        public class SharedData
        {
            public string m_name = string.Empty;
            public string m_ammoType = string.Empty;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public bool AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        return true;
    }

    /// <summary>
    /// An emptied stack leaves the inventory.
    /// </summary>
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    /// <summary>
    /// The first stack of the ammo type, or null.
    /// </summary>
    public ItemDrop.ItemData GetAmmoItem(string ammoType)
    {
        return m_inventory.Find(item => item.m_shared.m_ammoType == ammoType);
    }
}

public class Attack
{
    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;
    private ItemDrop.ItemData m_ammoItem;

    public ItemDrop.ItemData GetWeapon()
    {
        return m_weapon;
    }

    /// <summary>
    /// Where the game would start the attack of a character with a weapon.
    /// </summary>
    public void Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        FireProjectileBurst();
    }

    private void FireProjectileBurst()
    {
        // Without bait nothing is cast.
        if (!UseAmmo(out ItemDrop.ItemData ammoItem))
        {
            return;
        }
        new FishingFloat().Setup(m_character, new Vector3(), 0f, new HitData(), m_weapon, ammoItem);
    }

    private bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        Inventory inventory = m_character.GetInventory();
        ammoItem = inventory.GetAmmoItem(m_weapon.m_shared.m_ammoType);
        if (ammoItem == null)
        {
            return false;
        }
        m_ammoItem = ammoItem;
        inventory.RemoveItem(ammoItem, 1);
        return true;
    }
}

public class FishingFloat
{
    private static readonly List<FishingFloat> m_allInstances = new List<FishingFloat>();

    /// <summary>
    /// The floats in play, in the order they were set up.
    /// </summary>
    public static List<FishingFloat> GetAllInstances()
    {
        return m_allInstances;
    }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_allInstances.Add(this);
    }

    /// <summary>
    /// The game calls this when the line comes in without a catch; the game's own return of the
    /// bait is not rebuilt here.
    /// </summary>
    public void ReturnBait()
    {
    }
}
