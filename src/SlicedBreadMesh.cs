/*
 * Shrinks the bread's z scale as it is cut, from 1.5 when uncut down to 0 at MAXCUTS.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlicedBreadMesh : ItemMesh
{
    public override void UpdateItemMeshes(Item item)
    {
        base.UpdateItemMeshes(item);
        overAllMesh.transform.localScale = new Vector3(1, 1, (1 - ((float)item.NumTimesCut / item.GetData().MAXCUTS)) * 1.5f);
    }
}
