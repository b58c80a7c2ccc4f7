/*
 * Builds the list once in Start by instantiating one panel prefab per achievement from Player and
 * placing it under Content.
 */
using UnityEngine;

public class Achievements_Popup : MonoBehaviour {

	public GameObject Content;
	public GameObject ScrollBar;

	GameObject Panel;

	void Start () {

		foreach (var i in Player.Instance.GetActualAchievementList()) {
			Panel = Instantiate (StartGame.Achievement_Panel);
			Panel.transform.parent = Content.transform;
			Panel.GetComponent<Achievement_Panel> ().SetParametr (i);
		}

				
		}

	void OnEnable () {


	}
}
