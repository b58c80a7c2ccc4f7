/*
 * Lets the wheel show or hide the border around a prize icon.
 */
using UnityEngine;

public class FortuneIcon : MonoBehaviour
{
    public GameObject border;

    void OnEnable()
    {
    }

    public void ShowBorder(bool isShow)
    {
        border.SetActive(isShow);
    }
}
