using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window on the map or in a match. Popups are created 600 above their anchor and moved onto it
/// when shown.
/// </summary>
public class Popup : MonoBehaviour {

	public Const.PopupType Type;
	public Button Btn_Close;
	public AudioClip OpenClip;
	public AudioClip CloseClip;
	public bool DestroyAfterHide;

	void Awake () {
		// StartGame listens for ClosePopup and calls Hide.
		if (Btn_Close != null)
			Btn_Close.onClick.AddListener (() => Messenger<Popup>.Broadcast (Const.EventType.ClosePopup.ToString (), this));
	}

	public void Show () {
		gameObject.SetActive (true);
		GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		if (StartGame.as_Sound != null && OpenClip != null)
			StartGame.as_Sound.PlayOneShot (OpenClip);
	}

	public void Hide () {
		if (StartGame.as_Sound != null && CloseClip != null)
			StartGame.as_Sound.PlayOneShot (CloseClip);
		gameObject.SetActive (false);
		if (DestroyAfterHide)
			Destroy (gameObject);
	}

	// In a match the caller plays the clips itself.
	public void ShowInMatch () {
		gameObject.SetActive (true);
	}

	public void HideInMatch () {
		gameObject.SetActive (false);
	}
}
