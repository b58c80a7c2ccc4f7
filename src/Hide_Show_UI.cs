using UnityEngine;

/// <summary>
/// Hides the listed UI while a popup or dialog covers the screen.
/// </summary>
public class Hide_Show_UI : MonoBehaviour {

	public GameObject[] UI;
	public GameObject Training;

	public void Show (bool show) {
		for (int i = 0; i < UI.Length; i++)
			UI[i].SetActive (show);
	}

	public void ShowTraining (bool show) {
		Training.SetActive (show);
	}
}
