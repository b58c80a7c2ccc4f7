/*
 * Shows down only while Player.Instance.HealthMaxValue is under 10, rechecked on each enable.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    public GameObject down;
    
    void OnEnable()
    {
        down.SetActive(Player.Instance.HealthMaxValue < 10);
    }

}
