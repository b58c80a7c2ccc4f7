using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;

/// <summary>
/// An NPC's line of dialog. A tap on the NPC closes it (NPCPrefab.Click_Tapped).
/// </summary>
public class DialogPrefab : MonoBehaviour {

	public Quest quest;
	public Image Img_NPC;
	public Text Lbl_Content;

	public void Show () {
		Img_NPC.sprite = quest.Npc.SpriteNPC;
		Lbl_Content.text = LocalizationManager.Instance.GetValue (quest.Content);
		gameObject.SetActive (true);
	}
}
