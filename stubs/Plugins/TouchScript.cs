// Stand-in for the TouchScript gesture library (TouchScript.Gestures): gestures whose input is
// the host's `tap` and `pan` commands, through TapGesture.Tap and PanGesture.Pan.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState { Idle, Possible, Began, Changed, Ended, Cancelled, Failed, Recognized }

        public GestureState State { get; private set; }

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;

        protected void setState(GestureState state)
        {
            GestureState previous = State;
            State = state;
            StateChanged?.Invoke(this, new GestureStateChangeEventArgs(state, previous));
        }
    }

    public class GestureStateChangeEventArgs : EventArgs
    {
        public Gesture.GestureState State { get; private set; }
        public Gesture.GestureState PreviousState { get; private set; }

        public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
        {
            State = state;
            PreviousState = previousState;
        }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;

        public void Tap()
        {
            // The state goes straight to Recognized and stays there, whereas in TouchScript a tap
            // passes through Possible first and the gesture later goes back to Idle.
            setState(GestureState.Recognized);
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PanGesture : Gesture
    {
        public Vector3 LocalDeltaPosition { get; private set; }

        // One drag by delta (local units): Began, one Changed with the whole delta, Ended.
        public void Pan(Vector3 delta)
        {
            LocalDeltaPosition = Vector3.zero;
            setState(GestureState.Began);
            LocalDeltaPosition = delta;
            setState(GestureState.Changed);
            LocalDeltaPosition = Vector3.zero;
            setState(GestureState.Ended);
        }
    }
}
