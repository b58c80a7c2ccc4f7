/*
 * Holds an OK button and five day image slots; its methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class EDayBonus : MonoBehaviour {

	public Button Btn_Ok;
	public Image[] Img_Days=new Image[5];
	void Start () {
	
	}
	void OnEnable(){
		
	}
	void Btn_OkClick(){
		
	}
}
