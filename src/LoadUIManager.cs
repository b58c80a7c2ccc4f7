/*
 * Drives the loading screen as a singleton. StartLoadData must run first, taking the buttons, bar
 * and text from the object tagged "StartLoad". UpStep and StartImgLoad then fill the bar, and the
 * start button loads the map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


	public class LoadUIManager : Singleton<LoadUIManager>
{
	//graph

	public Button btnStart;
	public Button btnLang;
	public Image imgLoad;
	public Text txtReady;

	public float StepLoad;

	/// method

	public void SetActiveBtn(bool act){
		btnStart.gameObject.SetActive (act);

		 if(btnLang) btnLang.gameObject.SetActive (act);
	}

	public void StartLoadData(){
		StartLoad  SLoad = GameObject.FindGameObjectWithTag("StartLoad").GetComponent<StartLoad>();
		btnStart = SLoad.btnStart;
		btnLang = SLoad.btnLang;
		imgLoad = SLoad.imgLoad;
		txtReady = SLoad.txtReady;

		btnStart.onClick.AddListener(BtnStartOnClick);
		btnStart.gameObject.SetActive (false);

		if(btnLang) btnLang.gameObject.SetActive (false);

		txtReady.gameObject.SetActive (false);

		imgLoad.fillAmount = 0;
	}

	public void UpStep(){
		StepLoad += 0.02f;
	}

	public IEnumerator StartImgLoad(){
		// Each 0.1 s tick adds 0.001, so without UpStep the bar needs about 1000 ticks (100 s);
		// each UpStep is worth 20 ticks.
		while (StepLoad <= 1) {
			yield return new WaitForSeconds (0.1f);
			StepLoad += 0.001f;
			imgLoad.fillAmount = StepLoad;
		}
	}

	private void BtnStartOnClick(){
		btnStart.gameObject.SetActive (false);

		if(btnLang) btnLang.gameObject.SetActive (false);
		txtReady.gameObject.SetActive (true);

		SceneManager.LoadScene (Const.Scenes.Map);
	}

	public void HideUnity(){
		Application.ExternalEval (@"document.getElementById('unityPlayer').style.visibility = 'hidden';");
	}

	public void ShowUnity(){
		Application.ExternalEval (@"document.getElementById('unityPlayer').style.visibility = 'visible';");
	}

	public void Alert(string msg)
	{
		// Backslashes are escaped first so the later escapes are not doubled; "it's" becomes it\'s
		// inside the quoted string.
		string safeMsg = msg == null ? null : msg.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		Application.ExternalEval(@"alert(msg);".Replace("msg", "'Unity say:" + safeMsg + "'"));
	}
}
