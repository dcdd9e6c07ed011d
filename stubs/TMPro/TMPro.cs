// Stand-in for the TextMesh Pro UI text library: a text and an input field whose changes the
// renderer stand-in prints.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        private string shown;

        public string text
        {
            get => shown;
            set => RenderLog.Text(this, ref shown, value);
        }
    }

    public class TMP_InputField : Component
    {
        private string shown = string.Empty;

        public string text
        {
            get => shown;
            set => RenderLog.Text(this, ref shown, value);
        }

        /// <summary>
        /// True while the player types into the field; the host sets it.
        /// </summary>
        public bool isFocused { get; set; }
    }
}
