using UnityEngine;

/// <summary>
/// Shows the held item: one ItemMesh per ItemID after EMPTY, in the enum's order.
/// </summary>
public class ItemDisplay : MonoBehaviour
{
    [SerializeField] ItemMesh[] itemMeshes = new ItemMesh[8];

    public void SetItem(Item item)
    {
        for (int i = 0; i < itemMeshes.Length; i++)
        {
            itemMeshes[i].gameObject.SetActive(i == (int)item.ID - 1);
        }
        if (item.ID != Item.ItemID.EMPTY)
        {
            itemMeshes[(int)item.ID - 1].UpdateItemMeshes(item);
        }
    }
}
