/*
 * SetParameters spawns prefab instances evenly on a circle of the given radius in the XY plane.
 * Update then eases each toward its endPoints entry raised by 2.2 in y. DestroyAnim removes them
 * and this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class Glowworm_anim : MonoBehaviour {

	public GameObject glowworm_pref;

	public int numberOfObjects = 20;
	public float radius = 50f;
	public float Speed = 10f;
	public List<Vector3> endPoints;
	float angle;
	List<Transform> lst_Pref;
	Object pref;
	float fraction;

	bool _start_Rotate;

	public void SetParameters(){
		Generate_Pref (numberOfObjects);
	}

	public void DestroyAnim(){
		foreach (var item in lst_Pref) {
			Destroy (item.gameObject); 
		}
		Destroy (this);
	}

	void Update () {
		
		if (!_start_Rotate)
			return;
		
		// Each frame closes a fixed share of the gap, e.g. 10 × 0.016 ≈ 16%, so motion slows near
		// the target; endPoints needs an entry per instance.
		fraction = Speed * Time.deltaTime;
		for (int i = 0; i < lst_Pref.Count; i++) {
			lst_Pref [i].localPosition = Vector3.Lerp (lst_Pref [i].localPosition, new Vector3 (endPoints [i].x, endPoints [i].y + 2.2f, endPoints [i].z), fraction);
		}
	}

	void Generate_Pref(int count){
		lst_Pref = new List<Transform> (count);

		for (int i = 0; i < count; i++) {
			angle = i * Mathf.PI * 2 / numberOfObjects;
			Vector3 pos = new Vector3 (Mathf.Cos (angle), Mathf.Sin (angle), 0) * radius;
			pref = Instantiate (glowworm_pref, pos, Quaternion.identity);
			lst_Pref.Add ((pref as GameObject).GetComponent<Transform> ());
		}
		_start_Rotate = true;
	}


}
