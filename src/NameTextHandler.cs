/*
 * Sizes a background rectangle to the rendered width of a name text, on Start and whenever
 * UpdateTextLength is called.
 */
using UnityEngine;
using TMPro;

public class NameTextHandler : MonoBehaviour
{

    [SerializeField] TMP_Text nameText;
    [SerializeField] RectTransform backgroundImage;

    void Start()
    {
        UpdateTextLength();
    }

    public void UpdateTextLength()
    {
        // Rebuilding the text mesh first makes textBounds match the current string; the width then
        // gets 12 units of padding.
        nameText.ForceMeshUpdate();
        var length = nameText.textBounds.size.x;
        Debug.Log("Name text length: " + (length));
        backgroundImage.sizeDelta = new Vector2(length + 12, 100);
    }
}
