using UnityEngine;

/// <summary>
/// Has no members; only a component type.
/// </summary>
public class SCTimer : MonoBehaviour
{
}
