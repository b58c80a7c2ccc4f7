using UnityEngine;
using System.Collections;
using DaldeVan.Localization;
using UnityEngine.UI;

public class ActionPrefab : MonoBehaviour {

	public Text lblTime;

	void OnEnable () {	
		// Subscribes on every enable but unsubscribes only in OnDestroy, so each re-enable adds
		// another subscription.
		Messenger.AddListener (Const.EventType.ChangeActionTime.ToString (), UpdateAction);
	}


	private void UpdateAction() {
		// Hides the prefab when no action is running and returns before starting the timer.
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
