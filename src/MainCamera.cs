using UnityEngine;

public class MainCamera : MonoBehaviour {

	bool fullscreen;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// Runs every frame. Fullscreen takes the last listed resolution; windowed is set to
		// 760x620.
		Resolution[] resolutions = Screen.resolutions;
		fullscreen = Screen.fullScreen;
		if(fullscreen){
			Screen.SetResolution(resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height, fullscreen);
		}else{
			Screen.SetResolution(760, 620, fullscreen);
		}
	}
}
