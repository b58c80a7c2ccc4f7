// Stand-in for the JMF match-3 framework's parts the game touches (JMFUtils, GameManager with its
// AudioScript and AnimScript, WinningConditions): the board itself is not rebuilt; a round's end
// comes from EndGame, which the host's `win`/`lose` call.
using System;
using UnityEngine;

public static class JMFUtils
{
    public static GameManager gm;
    public static WinningConditions wc;
}

public class GameManager : MonoBehaviour
{
    public bool canMove = true;
    public bool checkedPossibleMove = true;
    public AudioScript audioScript;
    public AnimScript animScript;

    void Awake()
    {
        JMFUtils.gm = this;
    }
}

public class AudioScript : MonoBehaviour
{
    public AudioSource playerFX;
}

public class AnimScript : MonoBehaviour
{
    public GameObject dragon_anim;
}

public class WinningConditions : MonoBehaviour
{
    public bool isTimerGame;
    public bool canTimer = true;
    public float timeLeft;
    public int movesLeft;

    // Raised once per round: won, stars, score.
    public event Action<bool, int, int> GameOver;

    bool over;

    void Awake()
    {
        JMFUtils.wc = this;
    }

    void Update()
    {
        if (isTimerGame && canTimer && !over)
            timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
    }

    public void AddTimeOrMove(int amount)
    {
        if (isTimerGame)
            timeLeft += amount;
        else
            movesLeft += amount;
    }

    public void EndGame(bool won, int stars, int score)
    {
        if (over)
            return;
        over = true;
        GameOver?.Invoke(won, stars, score);
    }
}
