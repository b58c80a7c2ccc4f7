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
    }

}
