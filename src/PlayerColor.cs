using UnityEngine;

public class PlayerColor : MonoBehaviour
{
    [SerializeField] Renderer[] renderers;

    public void SetPlayerColor(Color color)
    {
        foreach (Renderer playerRenderer in renderers)
        {
            playerRenderer.material.color = color;
        }
    }
}
