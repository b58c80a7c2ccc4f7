/*
 * Swings a Text colour back and forth between SourceColor and TargetColor. Start sets the first
 * colour and goal, and begins now or after AfterSeconds. Update then eases toward the goal and
 * swaps the goal on arrival.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FlickerText : MonoBehaviour
{
	public bool StartFromSelfColor, StartFromSource;
	public int AfterSeconds;
	public Color SourceColor = Color.white;
	public Color TargetColor = Color.black;
	public float Speed = 1f;
	private Text _text;
	private Color _targetColor;
	private bool _startedFlicker;
	
	void Start()
	{
		_text = GetComponent<Text>();
		if (_text == null)
			Debug.Log("Text component not found: " + transform.gameObject.name);
		
		// StartFromSource reverses the pairing, so the text starts at TargetColor and heads for
		// SourceColor. StartFromSelfColor keeps the current colour and only picks the goal.
		if (!StartFromSelfColor)
		{
			if (!StartFromSource)
			{
				_text.color = SourceColor;
				_targetColor = TargetColor;
			}
			else
			{
				_text.color = TargetColor;
				_targetColor = SourceColor;
			}
		}
		else
		{
			if (!StartFromSource)
			{
				_targetColor = TargetColor;
			}
			else
			{
				_targetColor = SourceColor;
			}
		}
		
		if (AfterSeconds == 0)
			_startedFlicker = true;
		else
		{
			StartCoroutine(WaitTime());
		}
	}
	
	void Update()
	{
		if (!_startedFlicker)
			return;
		
		// Each frame closes a Speed × deltaTime share of the gap; for example, Speed 1 at 60 fps
		// covers 1/60 of it. Unity's Color equality allows tiny differences, which lets the swap
		// below fire.
		_text.color = Color.Lerp(_text.color, _targetColor, Time.deltaTime * Speed);
		if (_text.color == _targetColor)
		{
			if (_targetColor == TargetColor)
				_targetColor = SourceColor;
			else
			{
				_targetColor = TargetColor;
			}
		}
	}
	
	IEnumerator WaitTime ()
	{
		yield return new WaitForSeconds(AfterSeconds);
		_startedFlicker = true;
	}
}
