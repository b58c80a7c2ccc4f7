// The host's typed commands: what a player's touches and the match engine's outcome would do.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TouchScript.Gestures;

namespace Host
{
    /// <summary>
    /// Each command word maps to one call into the scene. A missing argument, a bad number or a
    /// missing object surfaces as an exception to the caller of Execute.
    /// </summary>
    public static class Commands
    {
        /// <summary>Runs one command line, then one second of the player loop; returns what it prints.</summary>
        public static string Execute(string line)
        {
            // Runs of spaces collapse, so "click  btn_Ok" still gives two words. An empty or
            // all-space line returns an empty string without running the loop.
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string result = "";
            // show, wait, quit and an unknown word return at once. Only the other commands are
            // followed by the extra second of the player loop.
            switch (w[0])
            {
                case "show": return Show();
                // The invariant culture makes "wait 0.5" read as half a second whatever the
                // machine's locale.
                case "wait": Engine.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); return "";
                case "click": result = Click(Find(w[1])); break;
                case "tap": Find(w[1]).GetComponent<TapGesture>().Tap(); break;
                case "pan": UnityEngine.Object.FindObjectOfType<PanGesture>().Pan(new Vector3(float.Parse(w[1]), 0, 0)); break;
                case "drag": Drag(Find(w[1]), Find(w[2])); break;
                case "key": Engine.PressKey(Enum.Parse<KeyCode>(w[1])); break;
                // The words after the method name are rejoined with single spaces as its one
                // string argument. "send Hero Say hi there" passes "hi there"; with only three
                // words, null is passed.
                case "send": Find(w[1]).SendMessage(w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null); break;
                case "win": JMFUtils.wc.EndGame(true, int.Parse(w[1]), int.Parse(w[2])); break;
                case "lose": JMFUtils.wc.EndGame(false, 0, 0); break;
                case "scene":
                    // Checked first, so a name with no registered builder is reported and nothing
                    // is loaded.
                    if (!Engine.HasScene(w[1])) throw new ArgumentException("no scene " + w[1]);
                    SceneManager.LoadScene(w[1]);
                    break;
                case "quit": Engine.QuitRequested = true; return "";
                default: return "unknown command: " + w[0];
            }
            // The extra second lets what the command started run before the result is returned.
            Engine.Run(1f);
            return result;
        }

        /// <summary>
        /// GameObject.Find only sees active objects, so a hidden popup or button can't be the
        /// target of a command.
        /// </summary>
        static GameObject Find(string name) =>
            GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);

        /// <summary>
        /// A disabled Button is reported rather than clicked. Otherwise every component
        /// implementing IPointerClickHandler gets the click at the current mouse position, a Button
        /// among them.
        /// </summary>
        static string Click(GameObject go)
        {
            var button = go.GetComponent<Button>();
            if (button != null && !button.interactable) return go.name + " is not interactable";
            foreach (var h in go.GetComponents<MonoBehaviour>().OfType<IPointerClickHandler>())
                h.OnPointerClick(new PointerEventData(null) { position = Input.mousePosition });
            return "";
        }

        static void Drag(GameObject from, GameObject to)
        {
            // One event object carries pointerDrag through all four phases, so drop handlers can
            // read which object was dragged.
            var data = new PointerEventData(null) { pointerDrag = from, position = Input.mousePosition };
            foreach (var h in from.GetComponents<MonoBehaviour>().OfType<IBeginDragHandler>()) h.OnBeginDrag(data);
            foreach (var h in from.GetComponents<MonoBehaviour>().OfType<IDragHandler>()) h.OnDrag(data);
            // Drop handlers are looked up on the target and its active children, so a drop onto a
            // slot reaches a DropMe placed on a child of it.
            foreach (var h in to.GetComponentsInChildren<MonoBehaviour>().OfType<IDropHandler>()) h.OnDrop(data);
            foreach (var h in from.GetComponents<MonoBehaviour>().OfType<IEndDragHandler>()) h.OnEndDrag(data);
        }

        /// <summary>The player's state and every active object with what it shows.</summary>
        public static string Show()
        {
            // Player data that is not loaded yet prints as 0 or an empty list instead of throwing.
            var p = Player.Instance;
            var sb = new StringBuilder();
            sb.AppendLine($"scene {Application.loadedLevelName}; player {p.VKId} {p.Name}; level {(p.Games == null ? 0 : p.Level)}; health {p.Health}/{p.HealthMaxValue}; "
                + $"coins {(p.InventoryAll == null ? 0 : p.Coins)}; stars {(p.Games == null ? 0 : p.GetStars())}; "
                + $"slots {string.Join(",", (p.InventorysMenu ?? new Player.InventoryMenu[0]).Where(m => m.GetInventory() != null).Select(m => m.Id + ":" + m.GetInventory().Type))}; "
                + $"friends {string.Join(",", p.Friends.Select(f => f.VkId + ":" + f.First_Name + "/" + f.Level))}");
            var wc = UnityEngine.Object.FindObjectOfType<WinningConditions>();
            // This line appears only when a WinningConditions object exists. It shows seconds for
            // a timed game and moves otherwise.
            if (wc != null)
                sb.AppendLine($"match {(wc.isTimerGame ? $"seconds {wc.timeLeft:0}" : $"moves {wc.movesLeft}")}; canMove {JMFUtils.gm.canMove}; canTimer {wc.canTimer}");
            // Every active object gets one line with its local x and the text, sprite, fill,
            // button state or slider value of its UI components. An image colour is printed only
            // when it isn't white.
            foreach (var go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy))
            {
                var parts = new StringBuilder();
                foreach (var c in go.GetComponents<Component>())
                    switch (c)
                    {
                        case Text t: parts.Append($" text=\"{t.text}\""); break;
                        case Image i: parts.Append($" sprite={i.sprite?.name} fill={i.fillAmount:0.###}{(i.color == Color.white ? "" : " color=" + i.color)}"); break;
                        case Button b: parts.Append(b.interactable ? " button" : " button(off)"); break;
                        case Slider s: parts.Append($" slider={s.value}/{s.maxValue}"); break;
                    }
                sb.AppendLine($"{go.name} x={go.transform.localPosition.x:0.#}{parts}");
            }
            return sb.ToString();
        }
    }
}
