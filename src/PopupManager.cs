/*
 * Drives one animated pop-up that other code reaches through Global.popupManager, which is set on
 * Awake. Error panels show a button that runs the caller's action or closes the pop-up. The
 * loading panel hides that button and plays the logo animation instead. Both paths go through
 * ShowPopup, which sets isShowed; ClosePopup reads and clears that flag. The countdown overloads
 * keep the button locked until their timer ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    public Animator animPopup;
    public Button btnPopupPanel;
    public TMPro.TextMeshProUGUI txtTitle;
    public TMPro.TextMeshProUGUI txtSubtitle;
    public TMPro.TextMeshProUGUI txtBtn;
    public Animator animLogo;
    /// <summary>
    /// True from ShowPopup until a close starts; the close coroutine checks it again after its wait
    /// to spot a pop-up reopened during the exit animation.
    /// </summary>
    bool isShowed;

    void Awake()
    {
        Global.popupManager = this;
    }

    void ShowPopup()
    {
        animPopup.gameObject.SetActive(true);
        animPopup.Play("PopupEnter");
        isShowed = true;
    }

    public void ClosePopup()
    {
        StartCoroutine(ClosePopupCoroutine());
    }

    /// <summary>
    /// Does nothing if no pop-up is shown. Otherwise it waits 0.6 s so the exit animation can play
    /// before the object is hidden, unless another panel was shown meanwhile.
    /// </summary>
    IEnumerator ClosePopupCoroutine()
    {
        if (isShowed)
        {
            animPopup.Play("PopupExit");
            isShowed = false;
            yield return new WaitForSeconds(0.6f);
            if (!isShowed)
            {
                animPopup.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The button is usable at once here, because no countdown runs.
    /// </summary>
    public void ShowErrorPanel(string title, string subtitle, string titleBtn, UnityEngine.Events.UnityAction act)
    {
        animLogo.gameObject.SetActive(false);
        btnPopupPanel.gameObject.SetActive(true);
        // Clearing first keeps only the latest action on the button, since the same button is
        // reused across panels.
        btnPopupPanel.onClick.RemoveAllListeners();
        btnPopupPanel.onClick.AddListener(act);
        txtTitle.text = title;
        txtSubtitle.text = subtitle;
        ShowPopup();
    }

    public void ShowErrorPanel(string title, string subtitle, string titleBtn, int timeCountDown, UnityEngine.Events.UnityAction act)
    {
        animLogo.gameObject.SetActive(false);
        btnPopupPanel.gameObject.SetActive(true);
        btnPopupPanel.onClick.RemoveAllListeners();
        btnPopupPanel.onClick.AddListener(act);
        // CountdownCoroutine unlocks the button again once the timer ends.
        btnPopupPanel.interactable = false;
        txtTitle.text = title;
        txtSubtitle.text = subtitle;
        ShowPopup();
        StartCoroutine(CountdownCoroutine(timeCountDown, titleBtn));
    }

    /// <summary>
    /// After the countdown unlocks it, the button only closes the pop-up.
    /// </summary>
    public void ShowErrorPanel(string title, string subtitle, string titleBtn, int timeCountDown, bool onlyClose)
    {
        animLogo.gameObject.SetActive(false);
        btnPopupPanel.gameObject.SetActive(true);
        btnPopupPanel.onClick.RemoveAllListeners();
        btnPopupPanel.onClick.AddListener(() => ClosePopup());
        btnPopupPanel.interactable = false;
        txtTitle.text = title;
        txtSubtitle.text = subtitle;
        ShowPopup();
        StartCoroutine(CountdownCoroutine(timeCountDown, titleBtn));
    }

    public void ShowLoadingPanel(string subtitle)
    {
        // With the button hidden, this panel stays until code calls ClosePopup.
        btnPopupPanel.gameObject.SetActive(false);
        animLogo.gameObject.SetActive(true);
        txtTitle.text = string.Empty;
        txtSubtitle.text = subtitle;
        ShowPopup();
        animLogo.Play("LogoLoading");
    }

    /// <summary>
    /// With time = 3 the label reads 3, 2, 1 at one-second steps. At 3 s it shows titleBtn and
    /// unlocks. With zero or a negative time it unlocks at once.
    /// </summary>
    IEnumerator CountdownCoroutine(int time, string titleBtn)
    {
        for (int i = time; i > 0; i--)
        {
            txtBtn.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        txtBtn.text = titleBtn;
        btnPopupPanel.interactable = true;
    }
}
