using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;

/// <summary>
/// Popup after a lost level: its name and task. Closed by its Popup's close button.
/// </summary>
public class LevelLosePrefab : MonoBehaviour {

	public Game ThisGame;
	public Text Lbl_Name;
	public Text Lbl_Task;

	public void SetParameters () {
		Lbl_Name.text = string.Format ("{0} {1}", LocalizationManager.Instance.GetValue ("level"), Player.Instance.GetNumberGame (ThisGame) + 1);
		Lbl_Task.text = ThisGame.GetStringTask ();
	}
}
