// Stand-in for Unity's UnityEngine.MonoBehaviour, Coroutine and yield instructions (engine not
// available here): coroutines run by the Engine's player loop, stopped by name only when started
// by name, as Unity does.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)Engine.Invoke(m, this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => Engine.StopCoroutines(co => ReferenceEquals(co.owner, this) && co.name == methodName);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(co => co == routine);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        internal int frame;             // frame of the last yield: resumes on a later frame
        internal double resumeAt;       // WaitForSeconds: scaled time to wait for
        internal Coroutine waitingOn;   // a coroutine this one waits for
        internal Coroutine waiter;      // the coroutine waiting for this one
        internal bool nested;           // started by yielding an IEnumerator: ends with its waiter
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
