/*
 * Spawns an item's prefab at the spawn point, or at this object's own position, with no rotation.
 * If the new object has a DraggableObject, it is given the item data. Null data or a missing
 * prefab returns null, which the shop's buy path treats as a failed spawn.
 */
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
    [Tooltip("Если null — будет использоваться transform.position")]
    public Transform spawnPoint;

    // возвращает созданный GameObject
    public GameObject Spawn(ItemData data)
    {
        if (data == null || data.prefab == null)
        {
            Debug.LogWarning("[ItemSpawner] no item/prefab");
            return null;
        }

        Vector3 pos = (spawnPoint != null) ? spawnPoint.position : transform.position;
        Quaternion rot = Quaternion.identity;

        var go = Instantiate(data.prefab, pos, rot);

        // если есть DraggableObject — присвоить данные
        var drag = go.GetComponent<DraggableObject>();
        if (drag != null)
        {
            drag.itemData = data;
        }

        return go;
    }
}
