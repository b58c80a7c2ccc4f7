// Stand-in for the GAF animation player (GAF.Core movie clips, GAFInternal.Core.IGAFMovieClip):
// clips of framesCount frames (1-based) played at 30 frames a second; a clip that reaches its last
// frame stops there and raises on_stop_play.
using System;
using UnityEngine;

namespace GAFInternal.Core
{
    public interface IGAFMovieClip
    {
        uint currentFrame { get; }
        bool isPlaying { get; }
        void play();
        void stop();
    }

    public abstract class GAFClipBehaviour : MonoBehaviour, IGAFMovieClip
    {
        const float FrameTime = 1f / 30f;

        public uint framesCount = 30;
        public uint currentFrame { get; private set; } = 1;
        public bool isPlaying { get; private set; }

        public event Action<IGAFMovieClip> on_stop_play;

        float elapsed;

        // Played again from its end, a clip starts over.
        public void play()
        {
            playFrom(currentFrame >= framesCount ? 1u : currentFrame);
        }

        public void stop()
        {
            isPlaying = false;
        }

        protected void playFrom(uint frame)
        {
            currentFrame = Math.Clamp(frame, 1u, Math.Max(framesCount, 1u));
            if (!isPlaying)
                elapsed = 0f;
            isPlaying = true;
        }

        protected void Update()
        {
            if (!isPlaying)
                return;
            elapsed += Time.deltaTime;
            while (isPlaying && elapsed >= FrameTime)
            {
                elapsed -= FrameTime;
                if (++currentFrame >= framesCount)
                {
                    currentFrame = framesCount;
                    isPlaying = false;
                    on_stop_play?.Invoke(this);
                }
            }
        }
    }
}

namespace GAF.Core
{
    using GAFInternal.Core;

    public class GAFBakedMovieClip : GAFClipBehaviour
    {
    }

    public class GAFMovieClip : GAFClipBehaviour
    {
        public void gotoAndPlay(uint frame)
        {
            playFrom(frame);
        }
    }
}
