/*
 * Moves the hero figure on the level map and drives its GAF walk clip. UpdatePosition and
 * UpdatePrevPosition place it at once on a level icon's hero_Position. GoToNewPosition sets a
 * target and starts the clip, and Update eases toward it. The clip's stop callback replays from
 * frame 2 until arrival sets stop.
 */
using UnityEngine;
using GAF.Core;

public class Hero : MonoBehaviour
{
    public GAFMovieClip gmc;
    public MeshRenderer mr_Icon;

    public float Speed = 2f;
    Vector3 localPositionToGo;
    Transform thisTransform;
    bool stop;
    bool walking;

    private void Awake()
    {
        thisTransform = transform;
        localPositionToGo = thisTransform.localPosition;
    }

    private void Start()
    {
        gmc.on_stop_play += gmc_on_stop_play;
        if (Player.Instance.Sprite_100 != null)
        {
            mr_Icon.material.mainTexture = Player.Instance.Sprite_100.texture;
        }
    }

    /// <summary>
    /// Runs when the clip finishes. If arrival set stop, it clears the flag and lets the clip rest;
    /// otherwise it restarts from frame 2 to loop the walk.
    /// </summary>
    private void gmc_on_stop_play(GAFInternal.Core.IGAFMovieClip obj)
    {
        if (stop)
            stop = false;
        else
            gmc.gotoAndPlay(2);
    }
    
    public void UpdatePrevPosition()
    {
        LevelIconPrefab prevLvl = StartGame.GetPrev_LvlPrefabActive();
        LevelIconPrefab lastLvl = StartGame.GetLast_LvlPrefabActive();
        // Stands on the last level when it is active, otherwise on the one before it; z is kept so
        // depth doesn't change.
        if (lastLvl.IsActive)
        {
            transform.localPosition = new Vector3(lastLvl.hero_Position.x, lastLvl.hero_Position.y, transform.localPosition.z);
        }
        else
        {
            transform.localPosition = new Vector3(prevLvl.hero_Position.x, prevLvl.hero_Position.y, transform.localPosition.z);
        }
    }

    public void UpdatePosition()
    {
        LevelIconPrefab lastLvl = StartGame.GetLast_LvlPrefabActive();
        transform.localPosition = new Vector3(lastLvl.hero_Position.x, lastLvl.hero_Position.y, transform.localPosition.z);
    }
    public void GoToNewPosition()
    {
        LevelIconPrefab lastLvl = StartGame.GetLast_LvlPrefabActive();
        localPositionToGo = new Vector3(lastLvl.hero_Position.x, lastLvl.hero_Position.y, transform.localPosition.z);
        if (localPositionToGo != thisTransform.localPosition)
        {
            gmc.gotoAndPlay(2);
            walking = true;
        }
    }

    /// <summary>
    /// Eases toward the target set by GoToNewPosition; on arrival the walk clip ends its loop.
    /// </summary>
    public void Update()
    {
        if (!walking)
            return;
        // Each frame closes a Speed × deltaTime share of the gap; for example, Speed 2 at 60 fps
        // moves 1/30 of the remaining distance, so the last 0.1 units are snapped.
        thisTransform.localPosition = Vector3.Lerp(thisTransform.localPosition, localPositionToGo, Speed * Time.deltaTime);
        if (Vector3.Distance(thisTransform.localPosition, localPositionToGo) < 0.1f)
        {
            thisTransform.localPosition = localPositionToGo;
            walking = false;
            stop = true;
        }
    }
}
