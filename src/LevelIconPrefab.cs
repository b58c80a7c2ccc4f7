using System;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// A level on the map: its stars, a lock while closed, and a tap that opens the level popup.
/// </summary>
public class LevelIconPrefab : MonoBehaviour {

	public Game Game;
	public Vector2 hero_Position;
	// Map location 1-5 (Glade, Forest, Elfgrad, Beach, Sea).
	public int Location;
	public GameObject[] Stars;
	public GameObject Lock;

	public bool IsActive {
		get { return Game != null && Game.Enable; }
	}

	public void UpdateStars () {
		int stars = Game != null ? Game.Stars : 0;
		for (int i = 0; i < Stars.Length; i++)
			Stars[i].SetActive (i < stars);
		Lock.SetActive (!IsActive);
	}

	void Click_Tapped (object sender, EventArgs e) {
		if (IsActive)
			Game.ShowLevel ();
	}

	void OnEnable () {
		if (GetComponent<TapGesture> () != null)
			GetComponent<TapGesture> ().Tapped += Click_Tapped;
	}

	void OnDisable () {
		if (GetComponent<TapGesture> () != null)
			GetComponent<TapGesture> ().Tapped -= Click_Tapped;
	}
}
