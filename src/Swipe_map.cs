/*
 * Scrolls the level-selection map sideways. Pan gestures and location buttons move a target
 * position, and Update eases the map toward it each frame, clamps it to the bounds and highlights
 * the location button whose band holds the current x. Up_Sky sets the lower bound minXPosition,
 * the sky offset and the edge margin _delta from the number of opened maps and the screen, and it
 * also shows and lays out that many location buttons. Any outside change to the map position is
 * taken up as the new target, so gestures, buttons and other movers all share localPositionToGo.
 */
using GAF.Core;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Класс обрабатывает карту выбора уровней
/// </summary>
public class Swipe_map : MonoBehaviour {

    // Скорость перемещения карты
    public float Speed = 10f;
    // Указатель на спрайт неба
    public SpriteRenderer img_Sky;
    // Левая граница карты
    public float maxXPosition;
    // Правая граница карты
    public float minXPosition;
    public Text text;
    public Button btn_Glade, btn_Forest, btn_Elfgrad, btn_Beach, btn_Sea;
    /// <summary>
    /// Setting either flag drops that axis of the pan delta in PanStateChanged, so dragging moves
    /// the map along the other axis only.
    /// </summary>
    public bool FreezeMoveY, FreezeMoveX;
    /// <summary>
    /// clr_Active marks the current location button and clr_NotAct the other four; UpBtnActive
    /// applies them.
    /// </summary>
    public Color clr_Active, clr_NotAct, clr_NotActText;

    // Начальная позиция перемещения
    private Vector3 localPositionToGo;
    // Последняя позиция перемещения
    private Vector3 lastLocalPosition;
    /// <summary>
    /// Pan movement of the latest gesture step, with frozen axes zeroed; it is added onto
    /// localPositionToGo.
    /// </summary>
    private Vector3 deltaPos;
    /// <summary>
    /// Per-frame Lerp factor, Speed times frame time, recomputed in each Update.
    /// </summary>
    private float fraction;
    // Компонент жестов
    private PanGesture gesture;
    // Трансформ объекта на сцене
    private Transform thisTransform;
    /// <summary>
    /// Screen resolution kept as floats, so the divisions in the aspect checks of Up_Sky keep their
    /// fractions.
    /// </summary>
    private float _width, _height;
    /// <summary>
    /// Margin that pulls both bounds inward in Update; set by Up_Sky and 0 until then.
    /// </summary>
    private int _delta = 0;

    /// <summary>
    /// Метод проверяет и задает стартовую позицию
    /// </summary>
    private void Awake()
    {
        thisTransform = transform;
        // Target and last-written position start equal to the current one, so the first Update
        // sees no outside move.
        localPositionToGo = lastLocalPosition = thisTransform.localPosition;
        // Read once here; Up_Sky uses them later to pick _delta.
        _width = Screen.currentResolution.width;
        _height = Screen.currentResolution.height;
        // Each button passes its location number, 1 to 5, to OnClick_Location.
        btn_Glade.onClick.AddListener(delegate () { OnClick_Location(1); });
        btn_Forest.onClick.AddListener(delegate () { OnClick_Location(2); });
        btn_Elfgrad.onClick.AddListener(delegate () { OnClick_Location(3); });
        btn_Beach.onClick.AddListener(delegate () { OnClick_Location(4); });
        btn_Sea.onClick.AddListener(delegate () { OnClick_Location(5); });
    }

    private void OnClick_Location(int num)
    {
        // A number outside 1 to 5 leaves pos at 0.
        float pos = 0;
        switch (num)
        {
            case 1: pos = 1900; break;
            case 2: pos = 1000; break;
            case 3: pos = 100; break;
            case 4: pos = -1000; break;
            case 5: pos = -2000; break;
        }
        UpBtnActive(num);
        // Only x changes; Update then eases the map toward this target. Each target lies inside
        // the highlight band with the same number, e.g. 100 is in (-441, 559], the band of
        // location 3.
        localPositionToGo = new Vector3(pos, localPositionToGo.y, localPositionToGo.z);
    }
    private void UpBtnActive(int num)
    {
        // Exactly one button gets clr_Active; any other number changes no colour.
        switch (num)
        {
            case 1:
                btn_Glade.GetComponent<Image>().color = clr_Active;
                btn_Forest.GetComponent<Image>().color = clr_NotAct;
                btn_Elfgrad.GetComponent<Image>().color = clr_NotAct;
                btn_Beach.GetComponent<Image>().color = clr_NotAct;
                btn_Sea.GetComponent<Image>().color = clr_NotAct;
                break;
            case 2:
                btn_Glade.GetComponent<Image>().color = clr_NotAct;
                btn_Forest.GetComponent<Image>().color = clr_Active;
                btn_Elfgrad.GetComponent<Image>().color = clr_NotAct;
                btn_Beach.GetComponent<Image>().color = clr_NotAct;
                btn_Sea.GetComponent<Image>().color = clr_NotAct;
                break;
            case 3:
                btn_Glade.GetComponent<Image>().color = clr_NotAct;
                btn_Forest.GetComponent<Image>().color = clr_NotAct;
                btn_Elfgrad.GetComponent<Image>().color = clr_Active;
                btn_Beach.GetComponent<Image>().color = clr_NotAct;
                btn_Sea.GetComponent<Image>().color = clr_NotAct;
                break;
            case 4:
                btn_Glade.GetComponent<Image>().color = clr_NotAct;
                btn_Forest.GetComponent<Image>().color = clr_NotAct;
                btn_Elfgrad.GetComponent<Image>().color = clr_NotAct;
                btn_Beach.GetComponent<Image>().color = clr_Active;
                btn_Sea.GetComponent<Image>().color = clr_NotAct;
                break;
            case 5:
                btn_Glade.GetComponent<Image>().color = clr_NotAct;
                btn_Forest.GetComponent<Image>().color = clr_NotAct;
                btn_Elfgrad.GetComponent<Image>().color = clr_NotAct;
                btn_Beach.GetComponent<Image>().color = clr_NotAct;
                btn_Sea.GetComponent<Image>().color = clr_Active;
                break;
        }
    }
    private void UpPos_LocBttns(int num)
    {
        // Turns on the first num buttons and never turns any off, so a later call with a smaller
        // num leaves the extra buttons shown.
        for (int i = 1; i <= num; i++)
        {
            switch (i)
            {
                case 1: btn_Glade.gameObject.SetActive(true); break;
                case 2: btn_Forest.gameObject.SetActive(true); break;
                case 3: btn_Elfgrad.gameObject.SetActive(true); break;
                case 4: btn_Beach.gameObject.SetActive(true); break;
                case 5: btn_Sea.gameObject.SetActive(true); break;
            }
        }
        // Centres the shown buttons around x 0 at y 50, about 100 units apart, e.g. two buttons at
        // -50 and 50.
        switch (num)
        {
            case 1:
                btn_Glade.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 50);
                break;
            case 2:
                btn_Glade.GetComponent<RectTransform>().anchoredPosition = new Vector2(-50, 50);
                btn_Forest.GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 50);
                break;
            case 3:
                btn_Glade.GetComponent<RectTransform>().anchoredPosition = new Vector2(-102.5f, 50);
                btn_Forest.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 50);
                btn_Elfgrad.GetComponent<RectTransform>().anchoredPosition = new Vector2(102.5f, 50);
                break;
            case 4:
                btn_Glade.GetComponent<RectTransform>().anchoredPosition = new Vector2(-150, 50);
                btn_Forest.GetComponent<RectTransform>().anchoredPosition = new Vector2(-50, 50);
                btn_Elfgrad.GetComponent<RectTransform>().anchoredPosition = new Vector2(50.5f, 50);
                btn_Beach.GetComponent<RectTransform>().anchoredPosition = new Vector2(150, 50);
                break;
            case 5:
                btn_Glade.GetComponent<RectTransform>().anchoredPosition = new Vector2(-205, 50);
                btn_Forest.GetComponent<RectTransform>().anchoredPosition = new Vector2(-102.5f, 50);
                btn_Elfgrad.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 50);
                btn_Beach.GetComponent<RectTransform>().anchoredPosition = new Vector2(102.5f, 50);
                btn_Sea.GetComponent<RectTransform>().anchoredPosition = new Vector2(205, 50);
                break;
        }
    }

    /// <summary>
    /// Метод обновляет позицию неба
    /// </summary>
    public void Up_Sky(int mapNumber)
    {
        // A mapNumber outside 1 to 5 leaves both values at 0.
        float pos_min = 0;
        float pos_sky = 0;
        switch (mapNumber)
        {
            case 1:
                pos_min = 1990;
                pos_sky = -1500;
                break;
            case 2:
                pos_min = 1046;
                pos_sky = -500;
                break;
            case 3:
                pos_min = 0;
                pos_sky = 500;
                break;
            case 4:
                pos_min = -1000;
                pos_sky = 1500;
                break;
            case 5:
                pos_min = -1900;
                pos_sky = 2400;
                break;
        }
        // Shows and lays out one location button per opened map.
        UpPos_LocBttns(mapNumber);
        img_Sky.transform.localPosition = new Vector3(pos_sky, img_Sky.transform.localPosition.y, img_Sky.transform.localPosition.z);
        // Lower scroll bound; maxXPosition is not changed here.
        minXPosition = pos_min;

        if (Player.Instance.Fullscreen)
        {
            // 16:10 and the listed sizes get a margin of 120; for 1680x1050, 1680/16 and 1050/10
            // are both 105, so _delta is 120.
            if (_width / 16 == _height / 10 || _width == 1280 && _height == 768 || _width == 1280 && _height == 800 || _width == 1440 && _height == 900 || _width == 1600 && _height == 1024 || _width == 1680 && _height == 1050)
            {
                _delta = 120;
            }
            else if (_width / 16 == _height / 9 || _width == 1280 && _height == 720 || _width == 1360 && _height == 768 || _width == 1366 && _height == 768 || _width == 1600 && _height == 900 || _width == 1920 && _height == 1080)
            {
                _delta = 175;
            }
            else if (_width == 1024 && _height == 768 || _width == 1152 && _height == 864 || _width == 1280 && _height == 960 || _width == 1400 && _height == 1050 || _width == 1600 && _height == 1200)
            {
                _delta = 35;
            }
            else
            {
                _delta = 30;
            }
        }
        else
        {
            // Windowed mode uses no margin.
            _delta = 0;
        }
    }

    /// <summary>
    /// Метод обновляет позицию карты и поначку
    /// </summary>
    public void UpdatePosition()
    {
        // Hands the placement over to StartGame.UpdateLevelPrefs with the last enabled game.
        var curLevel = Player.Instance.GetLastEnableGame();
        StartGame.UpdateLevelPrefs(curLevel, true);
    }

    /// <summary>
    /// Метод проверяет есть ли перемещение карты и корректирует ее под размеры карты
    /// </summary>
    private void Update()
    {
        // E.g. Speed 10 at 60 frames per second gives about 0.17, so each frame covers about a
        // sixth of the remaining gap; Vector3.Lerp clamps a factor above 1, so a very long frame
        // snaps straight to the target.
        fraction = Speed * Time.deltaTime;
        // A position other than the one written last frame means something else moved the map;
        // that position becomes the new target rather than being pulled back.
        if (thisTransform.localPosition != lastLocalPosition)
        {
            localPositionToGo = thisTransform.localPosition;
        }

        // Keeps the target inside the bounds shrunk by _delta, placing it 0.1 past the shrunk
        // edge; with maxXPosition 2000 and _delta 120, x is capped at 1880.1.
        if (localPositionToGo.x >= maxXPosition - _delta)
        {
            localPositionToGo.x = maxXPosition - _delta + 0.1f;
        }

        // The same for the lower bound: with minXPosition -1900 and _delta 120, x stops at
        // -1780.1.
        if (localPositionToGo.x <= minXPosition + _delta)
        {
            localPositionToGo.x = minXPosition + _delta - 0.1f;
        }


        // lastLocalPosition records what this frame wrote, for the outside-move check at the top
        // of the next Update.
        thisTransform.localPosition = lastLocalPosition = Vector3.Lerp(thisTransform.localPosition, localPositionToGo, fraction);

        // Highlights by x band: (1559, 2121] is 1, (559, 1559] is 2, (-441, 559] is 3, (-1441,
        // -441] is 4 and (-2121, -1441] is 5. The first match returns, and outside every band the
        // colours stay as they were.
        if (thisTransform.localPosition.x <= 2121)
        {
            if (thisTransform.localPosition.x > 1559) {
                UpBtnActive(1);
                return;
            }
        }
        if (thisTransform.localPosition.x <= 1559)
        {
            if (thisTransform.localPosition.x > 559) {
                UpBtnActive(2);
                return;
            }
        }
        if (thisTransform.localPosition.x <= 559)
        {
            if (thisTransform.localPosition.x > -441) {
                UpBtnActive(3);
                return;
            }
        }
        if (thisTransform.localPosition.x <= -441)
        {
            if (thisTransform.localPosition.x > -1441) {
                UpBtnActive(4);
                return;
            }
        }
        if (thisTransform.localPosition.x <= -1441)
        {
            if (thisTransform.localPosition.x > -2121) {
                UpBtnActive(5);
                return;
            }
        }
    }

    #region touch control scroll map
    /// <summary>
    /// Методом определяег вид перетаскивания карты
    /// </summary>
    private void PanStateChanged(object sender, GestureStateChangeEventArgs e)
    {
        gesture = sender as PanGesture;
        switch (e.State)
        {
            case Gesture.GestureState.Began:
            case Gesture.GestureState.Changed:
                // A frozen axis contributes 0, and z is always 0.
                deltaPos = new Vector3((this.FreezeMoveX ? 0f : gesture.LocalDeltaPosition.x), (this.FreezeMoveY ? 0f : gesture.LocalDeltaPosition.y));
                if (deltaPos != Vector3.zero)
                {
                    // Deltas pile onto the target while Update eases toward it and clamps it;
                    // states other than Began and Changed add nothing.
                    localPositionToGo += deltaPos;
                }
                break;
        }
    }
    /// <summary>
    /// Подключаем событие пальца из библиотеки TouchScript
    /// </summary>
    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so re-enabling the map does not attach the
        // handler twice.
        if (GetComponent<PanGesture>() != null)
            GetComponent<PanGesture>().StateChanged += PanStateChanged;
    }

    private void OnDisable()
    {
        if (GetComponent<PanGesture>() != null)
            GetComponent<PanGesture>().StateChanged -= PanStateChanged;
    }
    #endregion
}
