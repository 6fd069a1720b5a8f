/*
 * Enables the first DisplayLevel renderers and hides the rest, so level 4 shows indices 0 through
 * 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class TacoMesh : ItemMesh
{
    public override void UpdateItemMeshes(Item item)
    {
        base.UpdateItemMeshes(item);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = i <= item.DisplayLevel-1;
        }
    }
}
