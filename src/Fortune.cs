/*
 * Runs a once-a-day prize wheel. OnClick rolls 1..100, maps the roll to one of eight sectors,
 * grants the matching inventory item at once and starts Rotate. Rotate speeds the arrow up and
 * slows it to a creep, then Update stops it when it points at the sector's centre, and GetPrize
 * highlights the won icon and logs analytics. OnDisable still shows the prize if the panel closes
 * mid-spin. OnEnable resets the icons and arrow, and locks the button while Player.FortuneActive()
 * is false.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class Fortune : MonoBehaviour
{
    public GameObject arrow;

	public UnityEngine.Sprite EnglishSprite;
	public UnityEngine.Sprite RussianSprite;
	private UnityEngine.UI.Image _backgroundImage;

	public Button btn_zero;
	public Text lbl_Start;
    public Image Hand;
    public Image Club;
    public Image Stick;
    public Image Bomb;
    public Image Dragon;
    public Image Glowworm;
    public Image TimeAmulet;
    public Image MovieAmulet;

	/// <summary>
	/// Arrow speed in degrees per second: Rotate sets it and Update turns the arrow by it.
	/// </summary>
	int delta;
    Transform _transform;

    bool IsStart;

	bool _rotate;
	int _prizePercent;
	int _sector;
	float _angle;
	/// <summary>
	/// _down marks the final 50°/s creep; Update sets _break once the arrow is on target, which
	/// ends Rotate's slow-down loop.
	/// </summary>
	bool _break;
	bool _down;
	System.EventHandler<DaldeVan.Localization.ChangeEventType> _onChangeLanguage;

    private void OnEnable()
    {
        IsStart = false;
        var transpColor = new Color(1f, 1f, 1f, 0.5f);
        Hand.color = transpColor;
        Club.color = transpColor;
        Stick.color = transpColor;
        Bomb.color = transpColor;
        Dragon.color = transpColor;
        Glowworm.color = transpColor;
        TimeAmulet.color = transpColor;
        MovieAmulet.color = transpColor;

        // While the wheel is unavailable, IsStart makes OnClick ignore presses and Update shows
        // the remaining time.
        if (!Player.Instance.FortuneActive())
        {
			IsStart = true;
            btn_zero.interactable = false;
		}
        else
        {
            btn_zero.interactable = true;
        }
		
		if (_transform == null)
        {
			_transform = arrow.transform;
		}
		// The arrow starts at zero degrees on every open.
		_transform.rotation = Quaternion.identity;
    }
	
	private void Start()
	{
        btn_zero.onClick.AddListener(OnClick);
		_backgroundImage = GetComponent<UnityEngine.UI.Image>();
		ChangeLocalization(Singleton<DaldeVan.Localization.LocalizationManager>.Instance.CurrentLocale);
        // Kept in a field so OnDestroy can remove the same delegate instance from the language
        // event.
        _onChangeLanguage = delegate(object sender, DaldeVan.Localization.ChangeEventType locInfo)
        {
            ChangeLocalization(locInfo.NewLanguage);
        };
        Singleton<DaldeVan.Localization.LocalizationManager>.Instance.EventChangeLanguage += _onChangeLanguage;
	}

	private void OnDestroy()
	{
		Singleton<DaldeVan.Localization.LocalizationManager>.Instance.EventChangeLanguage -= _onChangeLanguage;
	}

	public void ChangeLocalization(string localization)
	{
		// Only "ru" and "en" change the background; any other locale leaves the current sprite.
		switch (localization)
		{
			case "ru":
				if (_backgroundImage)
				{
					_backgroundImage.sprite = RussianSprite;
				}
				break;
			case "en":
				if (_backgroundImage)
				{
					_backgroundImage.sprite = EnglishSprite;
				}
				break;
		}
	}
	
    void OnClick()
    {
        if (IsStart)
            return;

        IsStart = true;
        btn_zero.interactable = false;
        Player.Instance.FortuneDate = System.DateTime.Now.AddDays(1.0d);
        Player.Instance.Update_FortuneTime();

        // Unity's int Range excludes the upper bound, so this yields 1..100 and sector 8 gets 95 <
        // x <= 100, five values.
        _prizePercent = Random.Range(1, 101);
        _sector = GetSector();
		
        Player.InventoryType t = GetInvFromSector();
        // The prize is granted here, before the wheel turns; the spin only shows the result.
        Quest.QuestPrize prize = new Quest.QuestPrize(0, 1, t);
        Player.Instance.AddPrize(prize);

        string eventName = "FortuneStart";
        var parameters = new Dictionary<string, object>();
        parameters.Add("PlayerId", Player.Instance.VKId);
        Analytics.CustomEvent(eventName, parameters);
        if (Singleton<VKManager>.Instance.GAnalytics != null)
            Singleton<VKManager>.Instance.GAnalytics.LogEvent("Fortune", "Start", Player.Instance.VKId, 0L);
        
        StopCoroutine("Rotate");
        StartCoroutine(Rotate());
    }

    IEnumerator Rotate()
    {
        // Sector centre in degrees, eight 45° sectors: sector 3 gives 3*45-22.5 = 112.5, which
        // Mathf.Round (half to even) makes 112.
        _angle = Mathf.Round(_sector * 45f - 22.5f);
        _rotate = true;
        delta = 0;
        // Speed-up: 50°/s is added every 0.1 s, and the loop exits when delta goes from 1000 to
        // 1050, after 21 steps or about 2.1 s.
        while (delta <= 1000)
        {
            yield return new WaitForSeconds(0.1f);
            delta += 50;
        }

        delta = 1000;
        // Slow-down: 50°/s is removed every 0.1 s. When delta would reach 0 it is put back to 50
        // and _down is set, so the arrow creeps at 50°/s until Update sets _break. The reset
        // happens before the next yield, so Update never sees delta at 0.
        while (delta >= 0)
        {
            if (delta <= 50)
            {
                delta = 50;
                _down = true;
            }
            if (_break)
            {
                break;
            }
            yield return new WaitForSeconds(0.1f);
            delta -= 50;
        }

        _rotate = false;
        _break = false;
        _down = false;

        GetPrize();
    }

    /// <summary>
    /// Sectors 1 to 7 take 17, 17, 16, 15, 15, 10 and 5 of the 100 rolls; a roll of 42, for
    /// example, lands in sector 3. The fallback 0 can't be reached with rolls in 1..100.
    /// </summary>
    int GetSector()
    {
        if (_prizePercent >= 1 && _prizePercent <= 17) return 1;
        if (_prizePercent > 17 && _prizePercent <= 34) return 2;
        if (_prizePercent > 34 && _prizePercent <= 50) return 3;
        if (_prizePercent > 50 && _prizePercent <= 65) return 4;
        if (_prizePercent > 65 && _prizePercent <= 80) return 5;
        if (_prizePercent > 80 && _prizePercent <= 90) return 6;
        if (_prizePercent > 90 && _prizePercent <= 95) return 7;
        if (_prizePercent > 95 && _prizePercent <= 100) return 8;
        return 0;
    }

    /// <summary>
    /// A sector of 0 would leave clearImg null. OnDisable calls this only when _sector &gt; 0, and
    /// this method resets it afterwards.
    /// </summary>
    void GetPrize()
    {
        Image clearImg = null;

        switch (_sector)
        {
            case 1:
                clearImg = Hand;
                break;
            case 2:
                clearImg = Club;
                break;
            case 3:
                clearImg = Stick;
                break;
            case 4:
                clearImg = Bomb;
                break;
            case 5:
                clearImg = Dragon;
                break;
            case 6:
                clearImg = Glowworm;
                break;
            case 7:
                clearImg = TimeAmulet;
                break;
            case 8:
                clearImg = MovieAmulet;
                break;
        }

        clearImg.color = Color.white;
        clearImg.rectTransform.sizeDelta = new Vector2(65, 65);
        clearImg.GetComponent<FortuneIcon>().ShowBorder(true);

        string eventName = "FortuneGetPrize";
        var parameters = new Dictionary<string, object>();
        parameters.Add("PlayerId", Player.Instance.VKId);
        parameters.Add("PrizeId", _sector);
        Analytics.CustomEvent(eventName, parameters);

        if(Singleton<VKManager>.Instance.GAnalytics != null)
        {
            Singleton<VKManager>.Instance.GAnalytics.LogEvent("Fortune", "GetPrize", Player.Instance.VKId, _sector);
        }
        // Shown once: a later close does not show or log this prize again.
        _sector = 0;
    }

    Player.InventoryType GetInvFromSector()
    {
        Player.InventoryType type = Player.InventoryType.None;
        switch (_sector)
        {
            case 1:
                type = Player.InventoryType.Hand;
                break;
            case 2:
                type = Player.InventoryType.Club;
                break;
            case 3:
                type = Player.InventoryType.Stick;
                break;
            case 4:
                type = Player.InventoryType.Bomb;
                break;
            case 5:
                type = Player.InventoryType.Dragon;
                break;
            case 6:
                type = Player.InventoryType.Glowworm;
                break;
            case 7:
                type = Player.InventoryType.TimeAmulet;
                break;
            case 8:
                type = Player.InventoryType.MovieAmulet;
                break;
        }
        return type;
    }

    void Update()
    {
        if (_rotate)
        {
            if (_down && delta == 50 && !_break)
            {
                // At 50°/s and 60 fps each frame turns about 0.83°, under one degree, so the
                // rounded angle passes every whole degree and meets _angle within one turn.
                if (Mathf.Round(_transform.eulerAngles.z) == _angle)
                {
                    _break = true;
                }
            }
            _transform.Rotate(Vector3.back, delta * Time.deltaTime);
        }

        if (!Player.Instance.FortuneActive())
        {
            lbl_Start.text = Player.Instance.Get_FortuneTime();
			
        }
    }
	
	void OnDisable()
	{
        StopCoroutine("Rotate");
		_rotate = false;
		_break = false;
		_down = false;
		// Covers a panel closed mid-spin: the spin stops, but the prize already granted is still
		// shown and logged.
		if (_sector > 0)
		{
			GetPrize();
		}
	}
}
