/*
 * Base component holding a mesh root and renderers that subclasses reshape to show an Item's
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemMesh:MonoBehaviour
{

    [Header("Only for use by ItemDisplay")]
    [SerializeField] protected GameObject overAllMesh;
    [SerializeField] protected MeshRenderer[] renderers;

    public virtual void UpdateItemMeshes(Item item) {}
}
