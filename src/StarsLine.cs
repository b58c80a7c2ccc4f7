/*
 * Fills a UI Image as a progress line; Start caches it and empties it.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarsLine : MonoBehaviour {

    private Image img;

    public void UpLine(float num)
    {                
        img.fillAmount = num;
    }

    void Start () {
        img = GetComponent<Image>();
        UpLine(0f);
    }
}
