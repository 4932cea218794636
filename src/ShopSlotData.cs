/*
 * Serializable shop slot holding its item, a lock flag and a random replacement pool; the hidden
 * slotIndex defaults to -1.
 */
using System;
using UnityEngine;

[Serializable]
public class ShopSlotData
{
    public string slotId;

    public ItemData item;
    public bool locked = false;

    public bool replaceWithRandomOnBuy = false;

    public ItemData[] randomPool;

    [HideInInspector]
    public int slotIndex = -1;
}
