/*
 * Fills the player panel from Player.Instance once at Start, then keeps the health and level texts
 * current through Messenger events that deliver ready-made strings. Picture, name and experience
 * are set only at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMenu : MonoBehaviour {

    public Image img_Player;
    public Text name_Player;
    public Text lvl_Player;
    public Text exp_Player;
    public Text health_Player;
    public Slider sld_ExpLine;

    // Use this for initialization
    void Start () {
        img_Player.sprite = Player.Instance.Sprite_100;
        name_Player.text = Player.Instance.Name;
        lvl_Player.text = Player.Instance.Level.ToString();
        exp_Player.text = Player.Instance.GetExp();
        health_Player.text = Player.Instance.Health.ToString();
        Player.Instance.UpdateScrollExp(sld_ExpLine);
        // Added in Start and removed in OnDestroy, so a destroyed menu gets no further messages.
        Messenger<string>.AddListener(Const.EventType.OnChangeHealth.ToString(), OnChangeHealth);
        Messenger<string>.AddListener(Const.EventType.OnChangeLevel.ToString(), OnChangeLevel);
    }

    void OnDestroy () {
        Messenger<string>.RemoveListener(Const.EventType.OnChangeHealth.ToString(), OnChangeHealth);
        Messenger<string>.RemoveListener(Const.EventType.OnChangeLevel.ToString(), OnChangeLevel);
    }

    void OnChangeHealth (string health) { health_Player.text = health; }
    void OnChangeLevel (string level) { lvl_Player.text = level; }

}
