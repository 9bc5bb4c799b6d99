// Stand-in for the TextMeshPro asset (namespace TMPro): texts that keep their string and colour, and report
// bounds sized from the text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        // Width of a character and height of a line, in the text's local units, for bounds.
        const float cCharWidth = 18f;
        const float cLineHeight = 36f;

        string mText = "";

        public string text { get { return mText; } set { mText = value ?? ""; } }

        // Local bounds of the text, left-aligned in the rect (or at the origin without one), one line per '\n'.
        public Bounds bounds
        {
            get
            {
                string[] lLines = mText.Split('\n');
                int lLongest = 0;
                foreach (string lLine in lLines) { if (lLine.Length > lLongest) lLongest = lLine.Length; }
                Vector3 lSize = new Vector3(lLongest * cCharWidth, lLines.Length * cLineHeight, 0f);
                RectTransform lRt = transform as RectTransform;
                float lLeft = lRt != null ? lRt.rect.x : 0f;
                return new Bounds(new Vector3(lLeft + lSize.x / 2f, 0f, 0f), lSize);
            }
        }

        internal override string Drawn()
        {
            return enabled ? "text \"" + mText + "\"" + AlphaText() : null;
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
