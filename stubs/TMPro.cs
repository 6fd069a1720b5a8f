// Stand-in for TextMesh Pro (TMPro): not the package, only the text members that the game calls.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";

        public Bounds textBounds { get; private set; }

        /// <summary>
        /// Lays the current text out with a fixed advance of 10 units a character and a line 20 high.
        /// </summary>
        public void ForceMeshUpdate() => textBounds = new Bounds(Vector3.zero, new Vector3(text.Length * 10f, 20f, 0));
    }
}
