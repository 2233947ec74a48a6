// Stand-in for Unity UI (Image, Button, Toggle) and TextMesh Pro's TMP_Text.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { public Sprite sprite; public Color color = Color.white; }
    public class Button : MonoBehaviour { }
    public class Toggle : MonoBehaviour { public bool isOn; }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        Bounds b;
        public Bounds textBounds => b;
        public void ForceMeshUpdate() => b = new(default, new(10 * (text?.Length ?? 0), 10));
    }
}
