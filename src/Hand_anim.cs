/*
 * StartAnim stores a target and runs Anim, which turns off the match manager's possible-move
 * check. Anim scales the hand in two half-second steps, swaps in the gem sprite and lets Update
 * glide the object toward the target. Once it is within 0.1 on x and y, the check is turned back
 * on and the object is destroyed.
 */
using UnityEngine;
using System.Collections;

public class Hand_anim : MonoBehaviour {

	public GameObject hand_go;
	public SpriteRenderer gem_sr;
	public Sprite gem;

	Transform this_Transform;
	Vector3 sec_pos;

	float fraction;
	float speed = 5f;


	bool _anim, _end;

	public IEnumerator StartAnim(Vector3 sec_pos) {
		this.sec_pos = sec_pos;
		this_Transform = transform;
		yield return StartCoroutine (Anim ());
	}

	IEnumerator Anim(){
		StartMatch.GM.checkedPossibleMove = false;
		yield return new WaitForSeconds (0.5f);
		hand_go.transform.localScale = new Vector3 (7,7,1);
	
		yield return new WaitForSeconds (0.5f);
		hand_go.transform.localScale = new Vector3 (10,10,1);
		gem_sr.sprite = gem;
		_anim = true;


		// Polls every 0.1 s until Update sets _end.
		while (!_end) {
			yield return new WaitForSeconds (0.1f);
		}

		_anim = false;
		StartMatch.GM.checkedPossibleMove = true;


		Destroy (gameObject);

	}

	void Update(){
		if (!_anim)
			return;

		fraction = speed * Time.deltaTime;
		this_Transform.localPosition = Vector3.Lerp (this_Transform.localPosition, new Vector3(sec_pos.x, sec_pos.y, -10), fraction);
		if (Mathf.Abs (this_Transform.localPosition.x - sec_pos.x) < 0.1f)
			if (Mathf.Abs (this_Transform.localPosition.y - sec_pos.y) < 0.1f)
				_end = true;
	}

		
}
