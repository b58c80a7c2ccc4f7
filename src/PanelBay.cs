/*
 * Sells extra time or moves during a match for coins, with the price rising after each buy. When
 * coins run short it pauses the match and opens the bay popup, which the close button dismisses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class PanelBay : MonoBehaviour {

    public Button btn_Bay;
    public Text lbl_Bay, lbl_Price;
    public Tonemapping tMapping;
    public Popup popupBay;
    public Button btn_Close;
    public Hide_Show_UI fadePnl;

    /// <summary>
    /// Coin cost of the next purchase; starts at 25 and grows by 25 after each successful buy.
    /// </summary>
    private int price = 25;

    private void Awake()
    {
        // The bonus shown matches what Bay adds: 10 in timer mode, 5 otherwise.
        this.lbl_Bay.text = JMFUtils.wc.isTimerGame ? "+10" : "+5";
        this.lbl_Price.text = price.ToString();
    }

    // Use this for initialization
    void Start () {
        print(gameObject.name);
        btn_Bay.onClick.AddListener(Bay);
        btn_Close.onClick.AddListener(OnClick_btnClose);
    }

    // Update is called once per frame
    void Update () { }

    void Bay()
    {
        // Not enough coins: moves and the timer are halted and the popup opens; OnClick_btnClose
        // reverses these steps.
        if (Player.Instance.Coins < price)
        {
            JMFUtils.gm.audioScript.playerFX.PlayOneShot(popupBay.OpenClip);
            JMFUtils.gm.canMove = false;
            JMFUtils.wc.canTimer = false;
            fadePnl.Show(false);
            tMapping.enabled = true;
            popupBay.ShowInMatch();
        }
        else
        {
            Player.Instance.Coins -= price;
            JMFUtils.wc.AddTimeOrMove(JMFUtils.wc.isTimerGame ? 10 : 5);
            // Each purchase raises the price, e.g. 25, then 50, then 75.
            price += 25;
            lbl_Price.text = price.ToString();
        }
    }
    
    void OnClick_btnClose()
    {
        JMFUtils.gm.audioScript.playerFX.PlayOneShot(popupBay.CloseClip);
        JMFUtils.gm.canMove = true;
        JMFUtils.wc.canTimer = true;
        fadePnl.Show(true);
        tMapping.enabled = false;
        popupBay.HideInMatch();
    }
}
