using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the three quest icons on the map; a click opens its quest.
/// </summary>
public class QuestIconPrefab : MonoBehaviour {

	public Quest Quest;
	public Image Img_Icon;
	public Button Btn;

	void Awake () {
		if (Btn == null) Btn = GetComponent<Button> ();
		Btn.onClick.AddListener (Btn_OnClick);
	}

	// Player.UpdateQuestIcons calls this on all three icons; an icon without a quest is hidden.
	public void UpdateIcon () {
		gameObject.SetActive (Quest != null);
		if (Quest != null)
			Img_Icon.sprite = Player.LoadNPCIconImage (Quest.Npc.NpcType);
	}

	void Btn_OnClick () {
		Messenger<Quest, bool>.Broadcast (Const.EventType.ShowQuest.ToString (), Quest, false);
	}
}
