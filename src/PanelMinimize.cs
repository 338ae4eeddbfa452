/*
 * Switches a panel between shown and minimized, and shows or hides its toggle button depending on
 * whether ScriptSystem2.Instance exists. Start places Rect at half the panel's size, and OnClick
 * moves it between that offset and zero while showing or hiding Panel and ButtonImage. Each frame,
 * Update reopens the panel and hides the button when no instance exists. While an instance exists,
 * it minimizes the panel and enables the button again, unless the user has reopened the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelMinimize : MonoBehaviour
{

    public RectTransform Rect;
    public GameObject Panel;
    public Vector2 MaximizeOffset;
    bool Minimized;
    Button Btn;
    Image[] Images;
    public Image ButtonImage;
    bool Enabled = true;
    bool ForceEnabled = false;

	// Use this for initialization
	void Start()
    {
		if(Rect == null)
        {
            Rect = GetComponent<RectTransform>();
        }
        RectTransform PanelRect = Panel.GetComponent<RectTransform>();
                
        // This offset is where the button sits while the panel is open; e.g. a 400×200 panel gives
        // (200, 100).
        MaximizeOffset = PanelRect.sizeDelta/2;

        Rect.anchoredPosition = MaximizeOffset;

        Btn = GetComponent<Button>();
        Images = GetComponentsInChildren<Image>();

        if(ScriptSystem2.Instance == null)
        {
            Enabled = false;
            Btn.enabled = false;
            foreach (Image I in Images)
            {
                I.enabled = false;
            }
        }
    }

    public void OnClick()
    {
        if(Minimized)
        {
            Rect.anchoredPosition = MaximizeOffset;
            Panel.SetActive(true);
            ButtonImage.enabled = true;

            if (ScriptSystem2.Instance != null)
            {
                // Marks the panel as reopened by the user, so Update stops minimizing it while the
                // script system is active.
                ForceEnabled = true;
            }
        } else
        {
           
            Rect.anchoredPosition = Vector2.zero;
            Panel.SetActive(false);
            ButtonImage.enabled = false;

            if (ScriptSystem2.Instance != null)
            {
                ForceEnabled = false;
            }

        }

        Minimized = !Minimized;
    }
	
	// Update is called once per frame
	void Update()
    {
        if(ScriptSystem2.Instance == null)
        {
            ForceEnabled = false;
            if(Minimized)
            {
                OnClick();
            }
            if (Enabled)
            {
                Enabled = false;
                Btn.enabled = false;
                foreach (Image I in Images)
                {
                    I.enabled = false;
                }
            }

        } else
        {
            if(!ForceEnabled)
            {
                if(!Minimized)
                {
                    OnClick();
                }
                if (!Enabled)
                {
                    Enabled = true;
                    Btn.enabled = true;
                    foreach (Image I in Images)
                    {
                        // ButtonImage keeps whatever state OnClick gave it, which is off while
                        // minimized.
                        if(I != ButtonImage)
                        {
                            I.enabled = true;
                        }                       
                    }
                }

            }
         
        }
	}
}
