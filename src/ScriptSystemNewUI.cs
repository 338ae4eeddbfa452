/*
 * Shows the running script's captions and media panel and handles its Next and Cancel actions.
 * Hiding is deferred: a Hide call records Time.time, Update clears the text or hides the panel 0.5
 * seconds later, and a Show in between cancels the pending hide. Next sets a flag that ReadyButton
 * clears and skips current steps through ScriptSystem2.SkipAll, while Cancel asks for confirmation
 * before stopping ActiveScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptSystemNewUI : MonoBehaviour
{


    public Text Caption;
    public Text ViewCaption;

    public GameObject UI;
    public GameObject Cancel;
    public GameObject ViewNext;
    public GameObject ViewCancel;
    public Image FadeTo;
    public ScriptSystem2 RunningScript;

    bool m_NextPressed = false;

    bool ForceActive = false;

    public Text BigCaption;

    public GameObject FillScreen;
    public PopupConfirm POC;

    public GameObject ScriptImagePanel;

    public bool WaitForMovement;
    public ScriptSystem2 ActiveScript;

    public GameObject Next;

    /// <summary>
    /// -1 means no hide is pending. Hide calls record the time, and Update hides the text or media
    /// 0.5 seconds later.
    /// </summary>
    float BigTextTimer = -1;
    float LittleTextTimer = -1;
    float MediaTimer = -1;

    void OnEnable()
    {
    }

    public void ShowBigText(string Txt)
    {
        if (UI != null)
        {
            BigCaption.text = Txt;
            // Resetting the timer stops a hide still pending from clearing text shown right after
            // it.
            BigTextTimer = -1;

        }
    }
    public void HideBigText()
    {
        BigTextTimer = Time.time;
    }

    public void ShowLittleText(string Txt)
    {
        if (UI != null)
        {
            Caption.text = Txt;
            LittleTextTimer = -1;
        }
    }

    public void HideLittleText()
    {
        LittleTextTimer = Time.time;
    }

    /// <summary>
    /// Only starts the three delayed hides, so the UI clears half a second later.
    /// </summary>
    public void CloseAll()
    {
        HideLittleText();
        HideBigText();
        HideMedia();

    }

    public bool NextPressed
    {
        get { return m_NextPressed; }
    }

    public delegate void HandleCancel();
    public HandleCancel CancelAction;
    public void CancelButtonPressed()
    {
        // The script is stopped only from HandlePopupClick, after the user confirms.
        POC.PopupAt(0, 0, PopupConfirm.AppearOnSide.left, Cancel.gameObject, "Are you sure you wish to cancel?");
        POC.ClickHandler += HandlePopupClick;
    }

    public void HandlePopupClick(PopupConfirm.Result Res)
    {
        if (Res == PopupConfirm.Result.yes)
        {
            // CancelAction runs before the script is stopped.
            if (CancelAction != null)
                CancelAction();

            ScriptAddonAttach.StopScript(ActiveScript);
        }
    }



    void CancelActiveScript()
    {
        if (ActiveScript != null)
        {
            ActiveScript.Stop();
        }
        ActiveScript = null;
    }




    public void NextButtonPressed()
    {
        // The flag stays true until ReadyButton clears it.
        m_NextPressed = true;
        ScriptSystem2.SkipAll();

        Debug.Log("NextPressed");
    }


    public void ReadyButton(bool state)
    {

        m_NextPressed = false;
        if (state == false)
        {
            Next.SetActive(false);
        }
        else
        {
            Next.SetActive(true);
        }

    }

    public void ShowMedia()
    {
        ScriptImagePanel.SetActive(true);
        MediaTimer = -1;
    }

    public void HideMedia()
    {
        MediaTimer = Time.time;
    }



    /// <summary>
    /// Each timer fires once and goes back to -1, so nothing changes again until the next Hide.
    /// </summary>
    void Update()
    {
        if (LittleTextTimer != -1 && Time.time - LittleTextTimer > 0.5f)
        {
            LittleTextTimer = -1;
            Caption.text = string.Empty;
        }
        if (BigTextTimer != -1 && Time.time - BigTextTimer > 0.5f)
        {
            BigTextTimer = -1;
            BigCaption.text = string.Empty;
        }
        if (MediaTimer != -1 && Time.time - MediaTimer > 0.5f)
        {
            MediaTimer = -1;
            ScriptImagePanel.SetActive(false);
        }
    }
}
