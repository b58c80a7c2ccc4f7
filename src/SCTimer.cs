using UnityEngine;

/// <summary>
/// Hosts the player's timer coroutines, so it is kept across scene loads.
/// </summary>
public class SCTimer : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
