/*
 * Sizes a background panel to fit its name label, at start and on each UpdateTextLength call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NameTextHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text nameText;

    [SerializeField]
    private RectTransform backgroundImage;

    void Start()
    {
        UpdateTextLength();
    }
    public void UpdateTextLength()
    {
        // Rebuilds the mesh now so textBounds matches the current text.
        nameText.ForceMeshUpdate();

        float length = nameText.textBounds.size.x;
        
        Debug.Log("Name text length: " + length);

        // Adds 12 units of padding; height stays 100.
        backgroundImage.sizeDelta = new Vector2(length + 12.0f, 100.0f);
    }
}
