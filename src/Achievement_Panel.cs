/*
 * Fills one achievement row. SetParametr takes an Achievement and fetches the player's progress
 * for it from the Player singleton. It then sets the icon, three stars, localized description,
 * reward sprite and price, progress text, slider and claim button. OnEnable replays the last
 * achievement so the row refreshes when shown again. The claim button asks Player to grant the
 * reward and re-renders with the achievement it returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class Achievement_Panel : MonoBehaviour {
	
	public Image img_Icon;
	public Image img_Star_1;
	public Image img_Star_2;
	public Image img_Star_3;

	public Text lbl_Description;
	public Text lbl_Score;

	public Image img_Price;
	public Text lbl_Price;

	public Button btn_Ok;
	public Slider slider;

	private Achievement crrntAchv;
	private Player.AchievementPlayer plAchv;

	private Vector2 pivot = new Vector2(0.5f,0.5f);
	void Start () {

		btn_Ok.onClick.AddListener (OnClick_btnOk);
		lbl_Score.fontStyle = FontStyle.Bold;

	}
	
	void OnEnable () {
		SetParametr (crrntAchv);
	}
	public void SetParametr(Achievement achv){
		// Null is ignored, which also covers OnEnable firing before any achievement was set.
		if (achv == null)
			return;
		crrntAchv = achv;
		plAchv = Player.Instance.GetAchievementPlayer (crrntAchv);
		img_Icon.sprite = GetImage ();
		img_Star_1.sprite = GetStars (achv.State>1 );
		img_Star_2.sprite = GetStars (achv.State>2);
		// The third star needs State 3 and the player's quantity at or above the target; e.g.
		// State 3 with 40 of 50 leaves it empty.
		img_Star_3.sprite = GetStars (achv.State == 3 && plAchv != null && plAchv.Quantity >= achv.Quantity);

		// TimeInGame quantities are shown divided by 60 with integer division, e.g. a quantity of
		// 150 displays as 2.
		if (crrntAchv.AchievementType == AchievementType.TimeInGame) {
			lbl_Description.text = string.Format( Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue(achv.Description),(achv.Quantity/60));
		} else {
		lbl_Description.text = string.Format( Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue(achv.Description),achv.Quantity);
			}
		img_Price.sprite = achv.InventoryObject.Sprite;
		lbl_Price.text = achv.Price.ToString ();
		if (plAchv == null) {
			if (crrntAchv.AchievementType == AchievementType.TimeInGame) {
				lbl_Score.text = "0/" + achv.Quantity / 60;
			} else {
				lbl_Score.text = "0/" + achv.Quantity;
			}
			slider.value = 0;
			// With no progress record, the claim button stays hidden.
			btn_Ok.gameObject.SetActive (false);
		} else {
			if (crrntAchv.AchievementType == AchievementType.TimeInGame) {
				lbl_Score.text = plAchv.Quantity / 60 + "/" + achv.Quantity / 60;
			} else {
				lbl_Score.text = plAchv.Quantity + "/" + achv.Quantity;
			}
			// Float division gives the fill fraction; e.g. 30 of 50 sets 0.6.
			slider.value = (float)plAchv.Quantity / (float)achv.Quantity;
			btn_Ok.gameObject.SetActive (plAchv.Quantity >= achv.Quantity);
		}
	}

	void OnClick_btnOk(){
		Achievement newAchv = Player.Instance.PlayerAchievement_AddPrice(crrntAchv);
		SetParametr (newAchv);
	}
		


	/// <summary>
	/// Both states cut a 41-pixel square from the shared achievement sheet and differ only in x
	/// offset.
	/// </summary>
	private Sprite GetStars(bool done){
		if (done) {

			return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (3, 173, 41, 41), pivot);

		} else {
			return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (44, 173, 41, 41), pivot);
		}
	}

	private Sprite GetImage(){
				switch(crrntAchv.AchievementType)
				{
				case AchievementType.TimeInGame:
					return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (295, 220, 145, 145), pivot);

				case AchievementType.FriendsInGame:
					return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (0, 220, 145, 145), pivot);

				case AchievementType.GetStars:
					return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (295, 367, 145, 145), pivot);

				case AchievementType.DestroyFiveCube:
					return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (147, 220, 145, 145), pivot);

				case AchievementType.DestroyCubeInGame:
					return Sprite.Create (StartGame.Img_Achievments_Icon, new Rect (0, 367, 145, 145), pivot);

				case AchievementType.None:
				default:
					return null;

				}
			}
}
