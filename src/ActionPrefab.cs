/*
 * Banner for the current sale driven by ChangeActionTime. It shows itself only while Player has a
 * current offer, then refreshes the remaining-time label every second. It unsubscribes when
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using DaldeVan.Localization;
using UnityEngine.UI;

public class ActionPrefab : MonoBehaviour {

	public Text lblTime;

	void Awake () {	
		// Subscribes once and stays subscribed while hidden, so the next action shows it again.
		Messenger.AddListener (Const.EventType.ChangeActionTime.ToString (), UpdateAction);
	}


	private void UpdateAction() {
		// Activate first, because a coroutine cannot start on an inactive object.
		gameObject.SetActive (Player.Instance.ActionCrrnt != null);
		if (!gameObject.activeSelf)
			return;

		StopCoroutine ("UpdateActionTime");
		StartCoroutine (UpdateActionTime ());
	}

	private IEnumerator UpdateActionTime () {
		while (true) {
			lblTime.text = Player.Instance.GetActionTime (false);
			yield return new WaitForSeconds (1f);
		}
	}

	void OnDestroy () {
		Messenger.RemoveListener (Const.EventType.ChangeActionTime.ToString (), UpdateAction);
	}

}
