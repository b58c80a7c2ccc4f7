using UnityEngine;
using GAF.Core;
using TouchScript.Gestures;
using System;
using System.Collections;
/// <summary>
/// Класс отвечает за связь с анимацией и отображение нпс на карте
/// </summary>
public class NPCPrefab : MonoBehaviour {
    /// <summary>
    /// Тип
    /// </summary>
    public Player.NPCType NpcType;
    /// <summary>
    /// Связанный класс
    /// </summary>
    public NPC Npc;
    /// <summary>
    /// Активный квест, те что выдаст следующим          
    /// </summary>
    private Quest QuestActive;         
    /// <summary>
    /// Компонент анимации текущего нпс
    /// </summary>
    private GAF.Core.GAFBakedMovieClip clip;
    /// <summary>
    /// Случайное время анимации
    /// </summary>
	private float _sec;
    /// <summary>
    /// Задаем цвет для своего класса
    /// </summary>
	public Color ClrNotActive = Color.black;
    /// <summary>
    /// Разрешение на анимацию
    /// </summary>
    private bool _anim = true;
    /// <summary>
    /// Запущенный цикл анимации
    /// </summary>
    private Coroutine _crtnAnim;
    /// <summary>
    /// Состояние диалога
    /// </summary>
    private bool _isShowDlg = true;

    /// <summary>
    /// Корутин обновления нпс
    /// </summary>
	public IEnumerator Update_NPC()
    {
        // Если нпс существует и имеет открытые по игре квесты
        if (Npc == null || !Npc.IsActive) yield break;

        //Если компонент анимации пуст, то заполняем его
        if (clip == null)
            clip = GetComponent<GAFBakedMovieClip>();

        // Puts the NPC at Z = -20 and restarts the idle animation loop.
        Update_PositionAndAnim(); //Обновление позиции и анимации     

        //Проходимся по массиву квестов нпс
        for (int i = 0; i < Npc.QuestsArray.Length; i++)
        {

            //Если квест не существует или неактивен для отображения, идем дальше
            if (Npc.QuestsArray[i] == null || !Npc.QuestsArray[i].ShowPopup) continue;

            // Quests run in array order; the loop waits on each one shown before moving to the
            // next.
            QuestActive = Npc.QuestsArray[i]; //Указываем на данный квест

            if (QuestActive.IsDialog) //По типу диалога или показа квеста
            {
                Show_Dialog(QuestActive);
            }
            else if (QuestActive.IsActive && !QuestActive.GameComplete.Done)
            {
                if (QuestActive.IsBay)
                {
                    Show_Quest(QuestActive);
                }
                else
                {
                    // Exits here, so later quests are not reached until the coroutine runs again.
                    Messenger<Quest>.Broadcast(Const.EventType.AdQuestIcon.ToString(), QuestActive);
                    yield break;
                }
            }
            else
            {
                Show_Quest(QuestActive);
            }

            //И ждем пока старый квест сменится новым, после обработки сбрасываем триггер
            while (!QuestActive.Next)
            {
                yield return null;
            }
            // Reset so the same quest is not taken as handled the next time it is shown.
            QuestActive.Next = false;

            if (QuestActive.Complete)
            {
                // A finished quest clears the selection, so taps do nothing until another quest is
                // taken.
                QuestActive = null;
            }
        }        
    }

    /// <summary>
    /// Метод проверяет анимированн ли компонент анимации, если нет, то задаем
    /// </summary>
    void Start()
    {
        if (clip == null) clip = GetComponent<GAFBakedMovieClip>();
    }
    /// <summary>
    /// Метод обновляет позицию и анимацию нпс
    /// </summary>
    private void Update_PositionAndAnim()
    {         
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -20);
        // The older loop is stopped before the new one starts, so loops do not stack.
        _anim = false;
        if (_crtnAnim != null) StopCoroutine(_crtnAnim);
        _crtnAnim = StartCoroutine(RandomTime_Animation());
    }
    /// <summary>
    /// Корутин обновления анимации нпс
    /// </summary>    
    /// <returns></returns>
    IEnumerator RandomTime_Animation()
    {
        _anim = true;
        
        while (_anim)
        {
            //Получаем случайное время анимации
            _sec = UnityEngine.Random.Range(2f, 5f); 
            // Random 2 to 5 s pause, then 3 s of play, so NPCs do not all move together.
            yield return new WaitForSeconds(_sec);

            clip.play(); //Включаем анимацию
            _sec = 3;
            yield return new WaitForSeconds(_sec);

            clip.stop(); //Останавливаем анимацию
        }
        clip.stop(); //На случай выхода из цикла проверки выполнения на скрин анимации            
    }

    /// <summary>
    /// Метод отвечает за показ квеста
    /// </summary>
    /// <param name="quest"></param>
    private void Show_Quest(Quest quest)
    {
        quest.IsActive = true; //Активируем квест для отображения
        // The quest is saved as active before the popup opens, so it stays active even if the
        // popup is closed.
        Player.Instance.SrvConnect.SaveQuest(quest);
        /*Вызываем событие PopupQuest, чтобы просигналить окну квеста, открыться
        Параметорами события передаем данный квест и булево значения, говорящее
        нам что мы на карте*/
        Messenger<Quest, bool>.Broadcast(Const.EventType.ShowQuest.ToString(), quest, true);
        Messenger<Quest>.Broadcast(Const.EventType.AdQuestIcon.ToString(),quest);       
    }
    /// <summary>
    /// Метод отвечает за показ диалога
    /// </summary>
    /// <param name="quest"></param>
    public void Show_Dialog(Quest quest)
    {        
        //Устанавливаем слои камер для показа диалогов
        Messenger<Quest>.Broadcast(Const.EventType.ShowDialog.ToString(), quest);
        // Toggles the dialog state, so each ShowDialog needs one matching close to restore the
        // cameras and layers.
        ShowCloseDialog();      
    }

    /// <summary>
    /// Метод переключает слои камер, показывая нужное
    /// </summary>
    private void ChangeCameraLayers()
    {
        // Each call toggles its layer, so calling this twice restores the original culling.
        CameraExtensions.LayerCullingToggle(StartGame.UICamera, "UI");
        CameraExtensions.LayerCullingToggle(StartGame.UICamera, "Dialog");
        CameraExtensions.LayerCullingToggle(StartGame.MainCamera, "Level icon");
        CameraExtensions.LayerCullingToggle(StartGame.MainCamera, "NPC");
    }

    /// <summary>
    /// Метод управляет партиклами и размытием дальнего фона.
    /// </summary>    
    public void ShowCloseDialog()
    {
        ChangeCameraLayers();

        // Uses the value from before the flip at the end of the method.
        Messenger<bool, bool>.Broadcast(Const.EventType.FadeMap.ToString(), !_isShowDlg, false);
        if (QuestActive != null && QuestActive.IsTraining)
        {
            StartGame.FadeUI.GetComponent<Hide_Show_UI>().ShowTraining(!_isShowDlg);
        }

        // The dialog canvas is moved in front when the dialog opens and back when it closes.
        StartGame.CanvasDialog.GetComponent<Canvas>().sortingOrder = _isShowDlg ? 2 : 1;

        // Opening a dialog pulls the NPC to Z = -150, in front of the dialog; closing puts it at
        // 0, not the -20 set by Update_PositionAndAnim.
        transform.localPosition = !_isShowDlg ? new Vector3(transform.localPosition.x, transform.localPosition.y, 0) :
                                                  new Vector3(transform.localPosition.x, transform.localPosition.y, -150);
        _isShowDlg = !_isShowDlg;
    }


    private void Click_Tapped(object sender, EventArgs e)
    {
        if (QuestActive == null) return;
        if (QuestActive.IsDialog)
        {
            // _isShowDlg is already flipped, so false means a dialog is open and a tap closes it.
            if (!_isShowDlg)
            {
                Messenger<Quest>.Broadcast(Const.EventType.CloseDialog.ToString(), QuestActive);
            }
        }
        else
        {
            Messenger<Quest, bool>.Broadcast(Const.EventType.ShowQuest.ToString(), QuestActive, false);
        }
    }

    /// <summary>
    /// Метод проверяет попадает ли нпс в зону видимости
    /// </summary>
    void OnBecameVisible()
    {
        if (Npc == null || !Npc.IsActive) return;
        // Ends any loop still running before a new one starts, so returning into view does not
        // stack loops.
        _anim = false;
        if (_crtnAnim != null) StopCoroutine(_crtnAnim);
        _crtnAnim = StartCoroutine(RandomTime_Animation());
    }
    /// <summary>
    /// Метод проверяет попадает ли нпс не в зону видимости
    /// </summary>
    void OnBecameInvisible()
    {
        if (Npc == null || !Npc.IsActive) return;
        // The loop stops only at its next check, so the clip can still play once while off screen.
        _anim = false;
    }

    #region Setup Tap events
    /// <summary>
    /// Метод для подключения события нажатия на нпс
    /// </summary>
    private void OnEnable()
    {
        // The tap handler runs only if the NPC object has a TapGesture.
        if (GetComponent<TapGesture>() != null)
            GetComponent<TapGesture>().Tapped += Click_Tapped;
    }
    /// <summary>
    /// Метод для отключения события нажатия на нпс
    /// </summary>
    private void OnDisable()
    {
        if (GetComponent<TapGesture>() != null)
            GetComponent<TapGesture>().Tapped -= Click_Tapped;
    }
    #endregion
}
