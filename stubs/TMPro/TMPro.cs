// Stand-in for TextMeshPro (TMPro: TMP_Text, TextMeshProUGUI, TMP_Dropdown, TMP_InputField,
// TMP_InputValidator). Plain: texts are drawn by the player as characters.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : MonoBehaviour
    {
        public TMP_Text textComponent;
        public TMP_InputValidator inputValidator;
        public string text = "";
        public int caretPosition;

        /// <summary>A typed character: the validator decides and edits the text.</summary>
        public void Append(char input)
        {
            if (inputValidator != null) inputValidator.Validate(ref text, ref caretPosition, input);
            if (textComponent != null) textComponent.text = text;
        }
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        /// <summary>Shown while no option is chosen (value -1).</summary>
        public Graphic placeholder;
        private int current;

        public int value
        {
            get => current;
            set
            {
                current = value;
                if (captionText != null) captionText.text = value < 0 ? "" : options[value].text;
                if (placeholder != null) placeholder.gameObject.SetActive(value < 0);
            }
        }
    }
}
