using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Level_N scene's link between the match engine and the player.
/// </summary>
public class StartMatch : MonoBehaviour {

	public static bool IsClickMenuSkill;
	public static Player.InventoryObject InvObjct;
	public static Dragon_anim Dragon_anim;
	public static GameManager GM;

	/// <summary>
	/// The skill slots of the match, bound to the player's menu slots 1, 2, 3...
	/// </summary>
	public InventoryMenuPrefab[] Skills;

	void Awake () {
		GM = JMFUtils.gm;
		IsClickMenuSkill = false;
		InvObjct = null;
		for (int i = 0; i < Skills.Length; i++)
			Skills [i].Number = i + 1;
		Player.Instance.CurrentGame.IsBack = false;
		JMFUtils.wc.GameOver += OnGameOver;
	}

	void OnDestroy () {
		if (JMFUtils.wc != null)
			JMFUtils.wc.GameOver -= OnGameOver;
	}

	void OnGameOver (bool won, int stars, int score) {
		Game game = Player.Instance.CurrentGame;
		if (won) {
			game.Victory = true;
			game.Done = true;
			game.Score = score;
			Player.Instance.ExperienceFromGame = score;
			Player.Instance.CurrentStars = stars;
		} else {
			Player.Instance.Health -= 1;
		}
		SceneManager.LoadScene (Const.Scenes.Map);
	}
}
