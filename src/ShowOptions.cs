/*
 * Opens and closes the options popup during a match, halting moves and the timer while it is open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class ShowOptions : MonoBehaviour {
    #region Members

    public Tonemapping TMapping;
    public Popup PopupOptions;
    public Button Btn_Close;
    public Hide_Show_UI FadePnl;

    #endregion Members

    #region Unity Methods

    private void Start()
    {
        // The button on this same object opens the popup; Btn_Close is a separate button.
        GetComponent<Button>().onClick.AddListener(OnClick_btnOpen);
        Btn_Close.onClick.AddListener(OnClick_btnClose);
    }

    #endregion Unity Methods

    #region Event Handlers

    public void OnClick_btnOpen()
    {
        JMFUtils.gm.audioScript.playerFX.PlayOneShot(PopupOptions.OpenClip);
        JMFUtils.gm.canMove = false;
        JMFUtils.wc.canTimer = false;
        FadePnl.Show(false);
        TMapping.enabled = true;
        PopupOptions.ShowInMatch();
    }

    /// <summary>
    /// Undoes each step of OnClick_btnOpen so moves and the timer resume.
    /// </summary>
    private void OnClick_btnClose()
    {
        JMFUtils.gm.audioScript.playerFX.PlayOneShot(PopupOptions.CloseClip);
        JMFUtils.gm.canMove = true;
        JMFUtils.wc.canTimer = true;
        FadePnl.Show(true);
        TMapping.enabled = false;
        PopupOptions.HideInMatch();
    }

    #endregion Event Handlers
}
