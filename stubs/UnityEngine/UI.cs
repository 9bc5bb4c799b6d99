// Stand-in for UnityEngine.UI: the graphics (Image, Text), the controls that keep a value and fire their events
// (Button, Toggle with ToggleGroup, Slider, Dropdown, InputField), CanvasScaler and GridLayoutGroup.
// Clicks reach Button and Toggle through UnityEngine.EventSystems.UIInput.Click.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        Color mColor = Color.white;

        public Color color { get { return mColor; } set { mColor = value; } }

        public RectTransform rectTransform
        {
            get
            {
                RectTransform lRt = transform as RectTransform;
                return lRt != null ? lRt : gameObject.AddComponent<RectTransform>();
            }
        }

        // " alpha A" when the colour's alpha times the canvas groups' alphas is below 1.
        internal string AlphaText()
        {
            float lAlpha = color.a * CanvasGroup.GroupAlpha(gameObject);
            return lAlpha < 1f ? " alpha " + lAlpha.ToString("0.##", CultureInfo.InvariantCulture) : "";
        }

        internal static string Number(float pValue) { return pValue.ToString("0.##", CultureInfo.InvariantCulture); }
    }

    public class Image : Graphic
    {
        Sprite mSprite;
        Sprite mOverrideSprite;
        float mFillAmount = 1f;

        public Sprite sprite { get { return mSprite; } set { mSprite = value; } }
        // Drawn instead of sprite while set; reads back what is drawn.
        public Sprite overrideSprite { get { return mOverrideSprite != null ? mOverrideSprite : mSprite; } set { mOverrideSprite = value; } }
        public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

        internal override string Drawn()
        {
            if (!enabled) return null;
            Sprite lSprite = overrideSprite;
            string lFill = mFillAmount < 1f ? " fill " + Number(mFillAmount) : "";
            return "image " + (lSprite != null ? lSprite.name : "(none)") + lFill + AlphaText();
        }
    }

    public class Text : Graphic
    {
        string mText = "";

        public string text { get { return mText; } set { mText = value ?? ""; } }

        internal override string Drawn()
        {
            return enabled ? "text \"" + mText + "\"" + AlphaText() : null;
        }
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
        bool mInteractable = true;

        public bool interactable { get { return mInteractable; } set { mInteractable = value; } }
        public Image image
        {
            get { Image lImage = targetGraphic as Image; return lImage != null ? lImage : GetComponent<Image>(); }
            set { targetGraphic = value; }
        }

        // Interactable itself and under no CanvasGroup that turns interaction off.
        public bool IsInteractable() { return mInteractable && CanvasGroup.Allows(gameObject, false); }

        // There is no keyboard focus to move; the start program types into a field by its name.
        public virtual void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent mOnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return mOnClick; } set { mOnClick = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) mOnClick.Invoke();
        }

        internal override string Drawn()
        {
            return enabled ? (IsInteractable() ? "button" : "button (not interactable)") : null;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;

        // Turns off the other active toggles of this group; each fires its onValueChanged(false).
        internal void NotifyToggleOn(Toggle pToggle)
        {
            foreach (Toggle lToggle in Toggle.Members(this))
            {
                if (lToggle != pToggle) lToggle.isOn = false;
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        // Toggles that are enabled in an active object, in the order they became so: a group's members.
        static readonly List<Toggle> sActive = new List<Toggle>();

        bool mIsOn;
        ToggleGroup mGroup;
        UnityEvent<bool> mOnValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }
        public ToggleGroup group { get { return mGroup; } set { mGroup = value; } }

        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value) return;
                mIsOn = value;
                if (value && InLiveGroup()) mGroup.NotifyToggleOn(this);
                mOnValueChanged.Invoke(value);
            }
        }

        bool InLiveGroup() { return mGroup != null && mGroup.isActiveAndEnabled && isActiveAndEnabled; }

        internal static List<Toggle> Members(ToggleGroup pGroup)
        {
            sActive.RemoveAll(t => t == null);
            return sActive.FindAll(t => t.mGroup == pGroup);
        }

        void OnEnable() { if (!sActive.Contains(this)) sActive.Add(this); }
        void OnDisable() { sActive.Remove(this); }
        void OnDestroy() { sActive.Remove(this); }

        // A click flips the toggle, except that an on toggle stays on in a group that allows no switch off.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            if (mIsOn && InLiveGroup() && !mGroup.allowSwitchOff) return;
            isOn = !mIsOn;
        }

        internal override string Drawn()
        {
            return enabled ? (mIsOn ? "toggle on" : "toggle off") : null;
        }
    }

    public class Slider : Selectable
    {
        float mMinValue;
        float mMaxValue = 1f;
        float mValue;
        UnityEvent<float> mOnValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }
        public float minValue { get { return mMinValue; } set { mMinValue = value; this.value = mValue; } }
        public float maxValue { get { return mMaxValue; } set { mMaxValue = value; this.value = mValue; } }

        public float value
        {
            get { return mValue; }
            set
            {
                float lValue = Mathf.Clamp(value, mMinValue, mMaxValue);
                if (mValue == lValue) return;
                mValue = lValue;
                mOnValueChanged.Invoke(lValue);
            }
        }

        internal override string Drawn() { return enabled ? "slider " + Graphic.Number(mValue) : null; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        List<OptionData> mOptions = new List<OptionData>();
        int mValue;
        UnityEvent<int> mOnValueChanged = new UnityEvent<int>();

        public UnityEvent<int> onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }
        public List<OptionData> options { get { return mOptions; } set { mOptions = value; } }

        // An index into options (kept within them); with no options the value stays as it is.
        public int value
        {
            get { return mValue; }
            set
            {
                if (mOptions.Count == 0) return;
                int lValue = Mathf.Clamp(value, 0, mOptions.Count - 1);
                if (mValue == lValue) return;
                mValue = lValue;
                mOnValueChanged.Invoke(lValue);
            }
        }

        public void ClearOptions()
        {
            mOptions.Clear();
            mValue = 0;
        }

        internal override string Drawn()
        {
            if (!enabled) return null;
            string lShown = mValue < mOptions.Count ? " \"" + mOptions[mValue].text + "\"" : "";
            return "dropdown " + mValue + lShown;
        }
    }

    public class InputField : Selectable
    {
        string mText = "";
        int mCharacterLimit;
        UnityEvent<string> mOnValueChanged = new UnityEvent<string>();
        UnityEvent<string> mOnEndEdit = new UnityEvent<string>();

        public UnityEvent<string> onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }
        public UnityEvent<string> onEndEdit { get { return mOnEndEdit; } set { mOnEndEdit = value; } }

        // 0 means no limit; a longer text is cut to the limit.
        public int characterLimit { get { return mCharacterLimit; } set { mCharacterLimit = value < 0 ? 0 : value; text = mText; } }

        public string text
        {
            get { return mText; }
            set
            {
                string lText = value ?? "";
                if (mCharacterLimit > 0 && lText.Length > mCharacterLimit) lText = lText.Substring(0, mCharacterLimit);
                if (mText == lText) return;
                mText = lText;
                mOnValueChanged.Invoke(lText);
            }
        }

        // Typing comes from the start program's `type` command, so there is no caret to start.
        public void ActivateInputField() { }

        internal override string Drawn() { return enabled ? "input \"" + mText + "\"" : null; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    // Places the active children, in sibling order, left to right and top to bottom in cells of cellSize
    // separated by spacing, starting at the top left corner of this object's rect.
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing = Vector2.zero;
        // Cells in a row; 0 fits as many as the rect's width holds.
        public int constraintCount;

        void LateUpdate()
        {
            RectTransform lSelf = transform as RectTransform;
            Rect lRect = lSelf != null ? lSelf.rect : new Rect(0f, 0f, 0f, 0f);
            int lColumns = constraintCount > 0 ? constraintCount : Mathf.FloorToInt((lRect.width + spacing.x) / (cellSize.x + spacing.x) + 0.001f);
            if (lColumns < 1) lColumns = 1;
            int lIx = 0;
            foreach (Transform lChild in transform)
            {
                if (!lChild.gameObject.activeSelf) continue;
                RectTransform lChildRt = lChild as RectTransform;
                Vector2 lPivot = new Vector2(0.5f, 0.5f);
                if (lChildRt != null)
                {
                    lChildRt.sizeDelta = cellSize;
                    lPivot = lChildRt.pivot;
                }
                int lCol = lIx % lColumns;
                int lRow = lIx / lColumns;
                float lX = lRect.x + lCol * (cellSize.x + spacing.x) + cellSize.x * lPivot.x;
                float lY = lRect.y + lRect.height - lRow * (cellSize.y + spacing.y) - cellSize.y * (1f - lPivot.y);
                lChild.localPosition = new Vector3(lX, lY, lChild.localPosition.z);
                lIx++;
            }
        }
    }
}
