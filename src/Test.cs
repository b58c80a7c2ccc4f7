/*
 * Small LeanTween scenes: a cube moved with per-frame and completion logging, a color value tween
 * passing an extra argument, two paused moves resumed by keys, a tween jumped to its midpoint and
 * resumed later, and twenty cube moves driven while time is frozen.
 */
using UnityEngine;


public class Testing243 : MonoBehaviour {

	public GameObject cube1;
	void Start(){
		cube1.transform.localPosition = new Vector3(0f, 10, -10);
		// Moves the cube from y 10 to y 0 over one second; each update logs the interpolated
		// position.
		LeanTween.move (cube1, new Vector3 (0f, 0, -10), 1).setEaseInOutQuart ()
		.setOnUpdate((Vector3 val)=>{
			Debug.Log("val:"+val);
		})
		.setOnComplete(delegate(){
			Debug.Log("cube1 end pos:"+cube1.transform.position);
		});
	}
	void Update(){
	}
}

public class TestingColorTweening : MonoBehaviour {

	void Start() {
		LeanTween.value( gameObject, Color.red, Color.green, 1f ).setOnUpdate( OnTweenUpdate ).
		setOnUpdateParam( new object[]{""+2} );
	}
	void OnTweenUpdate(Color update, object obj) {
		object[] objA = (object[])obj;
		Debug.Log("update:"+update+" obj:"+objA[0]);
	}
}

public class TestingIssue : MonoBehaviour {

	private LTDescr lt;
	private LTDescr ff;
	private int id;
	private int fid;
	void Start () {
		LeanTween.init();
		lt = LeanTween.move( gameObject, 100*Vector3.one, 2);
		id = lt.id;
		// Both tweens move the same object and start paused; A resumes the move toward 100 on each
		// axis, D the move back toward zero.
		LeanTween.pause( id );
		
		ff = LeanTween.move( gameObject, Vector3.zero, 2);
		fid = ff.id;
		LeanTween.pause( fid );
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.A)){
			LeanTween.resume( id );
		}
		
		if(Input.GetKeyDown(KeyCode.D)){
			LeanTween.resume( fid );
		}
	}
}
public class TestingIssue2 : MonoBehaviour {

	public RectTransform rect;
	public GameObject go;
	public GameObject go2;

	private LTDescr descr;
	private bool set;
	void Start () {
		descr = LeanTween.move(go, new Vector3(0,0,100), 10);
		// Setting passed to 5 of the 10 seconds and updating places go halfway along its path
		// before the pause holds it there.
		descr.passed = 5f;
		descr.updateNow();
		descr.pause();

		LeanTween.scaleX(go2, (go2.transform.localScale*1.5f).x, 15).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.scaleY(go2, (go2.transform.localScale*1.5f).y, 15).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.scaleZ(go2, (go2.transform.localScale*1.5f).z, 15).setEase(LeanTweenType.easeInOutQuad);
	}
	void Update(){
		// Unscaled time keeps counting whatever timeScale is, so the resume fires once, five
		// seconds after startup.
		if(Time.unscaledTime > 5f && set == false){
			set = true;
			descr.resume();
			Debug.Log("resuming");
		}
	}
}
public class TestingMaxTweens : MonoBehaviour {

	void Awake(){
		// Sizes the tween pool to 20 in Awake, before Update creates any tween.
		LeanTween.init(20);
	}
	int tweenIter = 0;
	void Update(){
		if(tweenIter<20){
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
			Destroy(go.GetComponent(typeof(BoxCollider)));
			// Estimated time lets these tweens advance while timeScale is held at 0 below.
			LeanTween.moveX(go, 100, 2).setUseEstimatedTime(true).setOnComplete(delegate(){
				Debug.Log("finishes Time:"+Time.timeScale);
			}).setDelay(.1f);
			tweenIter++;
		}
		Time.timeScale = 0f;
	}
}
