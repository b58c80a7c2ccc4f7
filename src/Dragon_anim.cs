/*
 * Keeps the object at x 15, z -10, following the pointer's world y clamped to -25..15. StartFire
 * stops the tracking and turns on the fire particles.
 */
using UnityEngine;
using System.Collections;


public class Dragon_anim : MonoBehaviour {

	public ParticleSystem fire;
	Ray ray;
	float yCoor;

	bool _start = true;

	void Update () {
		if (!_start)
			return;
		
		ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		yCoor = ray.GetPoint (0f).y;
		if (yCoor > 15)
			yCoor = 15;
		else if (yCoor < -25)
			yCoor = -25;
		transform.position = new Vector3 (15, yCoor, -10);
	}

	public void StartFire(){
			StartCoroutine (Fire ());
	}

	public void DestroyFire(){
		Destroy (gameObject);
	}
		
	IEnumerator Fire(){
		_start = false;
		fire.gameObject.SetActive (true);
		yield return null;

		}

	}
