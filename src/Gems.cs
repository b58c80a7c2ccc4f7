/*
 * Shows or hides the shadow object; Shadow() without an argument hides it.
 */
using UnityEngine;

public class Gems : MonoBehaviour {

    public GameObject shadow;

    public void Shadow(bool show = false) {

        shadow.SetActive(show);
    }
}
