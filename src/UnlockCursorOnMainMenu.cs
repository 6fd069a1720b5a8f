/*
 * Shows and frees the mouse cursor whenever this component is enabled.
 */
using UnityEngine;

public class UnlockCursorOnMainMenu : MonoBehaviour
{
	public void OnEnable()
	{
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
