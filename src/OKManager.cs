/*
 * Scene component on the web-player API base that holds a log label and a button.
 */
using UnityEngine;
using UnityEngine.UI;

public class OKManager : OdnoklassnikiWebplayerAPI {

	public Text txtLog;
	public Button btn;

	void Start () {

	}
}
