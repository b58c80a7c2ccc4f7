/*
 * Holds one level's settings and progress, and turns them into localized task text and popups. A
 * game is built from a goal kind (a string or the enum), a target count and a limit. The text
 * methods pick a localization template by GType and fill it with those counts and plural-form
 * words chosen by GetDeclension. ShowLevel refreshes the friend and global top lists before it
 * builds the start popup, while ShowLevelLose builds the lose popup. Both popups are handed on
 * through a Messenger broadcast rather than shown here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Game
{
    public int Id;
    public bool Enable;
    public bool Done;
    public bool Victory;
    public bool IsBack;
    public int Stars;
    public int Score;
    public GameType GType;
    /// <summary>
    /// Target count for the goal; both constructors receive it as ObjectPrice.
    /// </summary>
    public int ObjectTask;
    /// <summary>
    /// Limit for the goal, formatted as the time value; in the Move kinds it also selects the
    /// plural word for moves.
    /// </summary>
    public int In;
    public Sprite Sprite_IconGame;
    public Player.TopPl[] TopPlFr;
    public Player.TopPl[] TopPlGl;

    /// <summary>
    /// Each array holds three localization keys ordered by plural form, and GetDeclension indexes
    /// them 0, 1 and 2, so every array needs exactly three entries in that order.
    /// </summary>
    private readonly string[] _orcsPl = { "dec_cuborg_0", "dec_cuborg_1", "dec_cuborg_2" };
    private readonly string[] _scorePl = { "dec_score_0", "dec_score_1", "dec_score_2" };
    private readonly string[] _gemsPl = { "dec_cube_0", "dec_cube_1", "dec_cube_2" };
    private readonly string[] _panelsPl = { "dec_cell_0", "dec_cell_1", "dec_cell_2" };
    private readonly string[] _movesPl = { "dec_step_0", "dec_step_1", "dec_step_2" };

    public Game()
    {
    }

    /// <summary>
    /// A goal name that GetGType does not recognise gives GameType.None, and the task-text methods
    /// then return an empty string.
    /// </summary>
    public Game(int Stars, int Score, string GameType, int ObjectPrice, int In, bool Enable = false, bool Done = false)
    {
        this.Stars = Stars;
        this.Score = Score;
        GType = GetGType(GameType);
        ObjectTask = ObjectPrice;
        this.In = In;
        this.Enable = Enable;
        this.Done = Done;
    }

    public Game(int Stars, int Score, GameType GType, int ObjectPrice, int In, bool Enable = false, bool Done = false)
    {
        this.Stars = Stars;
        this.Score = Score;
        this.GType = GType;
        ObjectTask = ObjectPrice;
        this.In = In;
        this.Enable = Enable;
        this.Done = Done;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "scoretime" maps to None rather than ScoreTime.
    /// </summary>
    private GameType GetGType(string type)
    {
        switch (type)
        {
            case "DestroyTime":
                return GameType.DestroyTime;
            case "ScoreTime":
                return GameType.ScoreTime;
            case "DownTime":
                return GameType.DownTime;
            case "ClearTime":
                return GameType.ClearTime;
            case "DestroyMove":
                return GameType.DestroyMove;
            case "ScoreMove":
                return GameType.ScoreMove;
            case "DownMove":
                return GameType.DownMove;
            case "ClearMove":
                return GameType.ClearMove;
            default:
                return GameType.None;
        }
    }

    public string GetStringTask()
    {
        return GetTask(ObjectTask, In);
    }

    /// <summary>
    /// num goes in as format argument {1}, which shifts the later arguments one place compared with
    /// GetTask, so the game_task_N templates must use that order. The Time kinds pass four
    /// arguments, and the Move kinds pass a fifth, the plural word for In.
    /// </summary>
    public string GetStringTaskForGame(string num)
    {
        string object_price = ObjectTask.ToString();
        string time = In.ToString();

        switch (GType)
        {
            case GameType.DestroyTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_0"), object_price, num, GetDeclension(ObjectTask, _orcsPl), time);
            case GameType.ScoreTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_1"), object_price, num, GetDeclension(ObjectTask, _scorePl), time);
            case GameType.DownTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_2"), object_price, num, GetDeclension(ObjectTask, _gemsPl), time);
            case GameType.ClearTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_3"), object_price, num, GetDeclension(ObjectTask, _panelsPl), time);
            case GameType.DestroyMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_4"), object_price, num, GetDeclension(ObjectTask, _orcsPl), time, GetDeclension(In, _movesPl));
            case GameType.ScoreMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_5"), object_price, num, GetDeclension(ObjectTask, _scorePl), time, GetDeclension(In, _movesPl));
            case GameType.DownMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_6"), object_price, num, GetDeclension(ObjectTask, _gemsPl), time, GetDeclension(In, _movesPl));
            case GameType.ClearMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("game_task_7"), object_price, num, GetDeclension(ObjectTask, _panelsPl), time, GetDeclension(In, _movesPl));
        }
        return string.Empty;
    }

    /// <summary>
    /// The parameters hide the fields of the same name, so a caller can format other counts while
    /// GType still comes from this instance; GetStringTask passes the fields themselves.
    /// </summary>
    public string GetTask(int ObjectTask, int In)
    {
        string object_price = ObjectTask.ToString();
        string time = In.ToString();

        // The case order follows the key suffixes: DestroyTime uses task_0 and ClearMove uses
        // task_7.
        switch (GType)
        {
            case GameType.DestroyTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_0"), object_price, GetDeclension(ObjectTask, _orcsPl), time);
            case GameType.ScoreTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_1"), object_price, GetDeclension(ObjectTask, _scorePl), time);
            case GameType.DownTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_2"), object_price, GetDeclension(ObjectTask, _gemsPl), time);
            case GameType.ClearTime:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_3"), object_price, GetDeclension(ObjectTask, _panelsPl), time);
            case GameType.DestroyMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_4"), object_price, GetDeclension(ObjectTask, _orcsPl), time, GetDeclension(In, _movesPl));
            case GameType.ScoreMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_5"), object_price, GetDeclension(ObjectTask, _scorePl), time, GetDeclension(In, _movesPl));
            case GameType.DownMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_6"), object_price, GetDeclension(ObjectTask, _gemsPl), time, GetDeclension(In, _movesPl));
            case GameType.ClearMove:
                return string.Format(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue("task_7"), object_price, GetDeclension(ObjectTask, _panelsPl), time, GetDeclension(In, _movesPl));
        }
        return string.Empty;
    }

    public string GetTaskForGame(int ObjectTask, int In)
    {
        return "None!!!!";
    }

    private string GetDeclension(int num, string[] plurals)
    {
        // Index 0 is for a last digit of 1 except 11, index 1 for a last digit of 2–4 outside
        // 12–14, and index 2 for the rest. For example, 21 gives 0, 22 gives 1, 13 gives 2 because
        // 13 % 100 lies in 10–19, and 5 gives 2. A negative number keeps its sign under %, so -1
        // gives 2.
        int i = (num % 10 == 1 && num % 100 != 11 ? 0 : num % 10 >= 2 && num % 10 <= 4 && (num % 100 < 10 || num % 100 >= 20) ? 1 : 2);
        return Singleton<DaldeVan.Localization.LocalizationManager>.Instance.GetValue(plurals[i]);
    }

    public void UpdateTopLists()
    {
        // ToArray stores snapshots, so the lists change only when this method runs again.
        TopPlFr = Player.Instance.GetTopFriendsForGame(this).ToArray();
        TopPlGl = Player.Instance.GetTopPlayersForGame(this).ToArray();
    }

    public void ShowLevel()
    {
        // The lists are filled first so that they are current before the popup receives this game
        // through ThisGame.
        UpdateTopLists();

        // Each call creates a new copy of the prefab, so repeated calls produce separate popups.
        GameObject uiStart = UnityEngine.Object.Instantiate(StartGame.LevelStartPrefab);
        var levelStart = uiStart.GetComponent<LevelStartPrefab>();
        levelStart.ThisGame = this;
        // The displayed level number comes from Player rather than from Id.
        levelStart.Number = Player.Instance.GetNumberGame(this);
        levelStart.IconGame = Sprite_IconGame;
        levelStart.SetParameters();
        uiStart.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 600f);
        // The copy is destroyed once hidden, so popups from repeated calls do not pile up in the
        // scene.
        uiStart.GetComponent<Popup>().DestroyAfterHide = true;
        // The event key is the enum name string, which listeners must subscribe with.
        Messenger<Popup>.Broadcast(Const.EventType.ShowPopup.ToString(), uiStart.GetComponent<Popup>());
    }

    public void ShowLevelLose()
    {
        // Unlike ShowLevel, the top lists are not refreshed here.
        GameObject uiLose = UnityEngine.Object.Instantiate(StartGame.LevelLosePrefab);
        var levelLose = uiLose.GetComponent<LevelLosePrefab>();
        levelLose.ThisGame = this;
        levelLose.SetParameters();
        uiLose.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 600f);
        uiLose.GetComponent<Popup>().DestroyAfterHide = true;

        Messenger<Popup>.Broadcast(Const.EventType.ShowPopup.ToString(), uiLose.GetComponent<Popup>());
    }
    
    /// <summary>
    /// None is only the fallback from GetGType, and none of the text switches handle it.
    /// </summary>
    public enum GameType
    {
        DestroyTime,
        ScoreTime,
        DownTime,
        ClearTime,
        DestroyMove,
        ScoreMove,
        DownMove,
        ClearMove,
        None
    }
}
