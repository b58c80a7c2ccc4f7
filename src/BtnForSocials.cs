/*
 * On Start, fills any unassigned icon field from the child of the same name. It then hides img_VK
 * and img_OK and shows img_Other, skipping any icon not found.
 */
using UnityEngine;

public class BtnForSocials : MonoBehaviour {
	public GameObject img_VK;
	public GameObject img_OK;
	public GameObject img_Other;

	// Use this for initialization
	void Start () {
		if (img_VK == null) {
			Transform img = transform.FindChild ("img_VK");
			if(img!=null)
			img_VK = img.gameObject;
		}
		if (img_OK == null) {
			Transform img = transform.FindChild ("img_OK");
			if (img != null)
				img_OK = img.gameObject;
		}
		
		if (img_Other == null) {
			Transform img = transform.FindChild ("img_Other");
			if (img != null)
				img_Other = img.gameObject;
		}
		

		if (img_VK != null)
			img_VK.SetActive (false);
		if (img_OK != null)
			img_OK.SetActive (false);
		if (img_Other != null)
			img_Other.SetActive (true);

	}
	
}
