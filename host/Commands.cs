// The start's typed commands: press, call, key, wait, look, quit, and drag, type, choose for the editor's mouse and fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Host
{
    public class Commands
    {
        private readonly Action<string> _print;

        public Commands(Action<string> print = null)
        {
            _print = print ?? (s => System.Console.WriteLine(s));
        }

        /// <summary>Runs one command; returns the seconds of frames it asks for.</summary>
        public float Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return 0f;
            }
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "press": Press(rest); return 0f;
                case "call": Call(rest); return 0f;
                case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); return 0f;
                case "wait": return float.Parse(rest, CultureInfo.InvariantCulture);
                case "look": Look(); return 0f;
                case "quit": Engine.QuitRequested = true; return 0f;
                case "drag": Drag(rest); return 0f;
                case "type": return Type(rest);
                case "choose": Choose(rest); return 0f;
            }
            _print("unknown command: " + words[0]);
            return 0f;
        }

        /// <summary>A tap on the active object NAME (NAME#N: the Nth active object so named, e.g. a list's rows), delivered as NGUI does.</summary>
        public void Press(string name)
        {
            GameObject target = Active(name);
            if (target == null)
            {
                _print("press: no active object " + name);
                return;
            }
            if (Refused("press", name, target))
            {
                return;
            }
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// A mouse drag of NAME to the active object TARGET (or the screen point X Y), as NGUI delivers it:
        /// OnPress(true) to the part of NAME nearest the camera that has a collider (NAME itself without one),
        /// the mouse moved there with OnDrag, and released with OnPress(false).
        /// </summary>
        public void Drag(string text)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            GameObject source = words.Length > 1 ? Active(words[0]) : null;
            GameObject target = words.Length == 2 ? Active(words[1]) : null;
            Camera camera = Camera.main;
            float x = 0f, y = 0f;
            bool point = words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            if (source == null || camera == null || target == null && !point)
            {
                _print("drag: needs an active object and an active target or a screen point: " + text);
                return;
            }
            if (Refused("drag", words[0], source))
            {
                return;
            }
            GameObject pressed = source;
            float nearest = float.MaxValue;
            foreach (BoxCollider box in source.GetComponentsInChildren<BoxCollider>())
            {
                float z = box.transform.TransformPoint(box.center).z - Mathf.Abs(box.transform.lossyScale.z * box.size.z) / 2f;
                if (box.enabled && z < nearest)
                {
                    nearest = z;
                    pressed = box.gameObject;
                }
            }
            Vector3 from = camera.WorldToScreenPoint(pressed.transform.position);
            Vector3 to = point ? new Vector3(x, y, 0f) : camera.WorldToScreenPoint(target.transform.position);
            Engine.SetMouse(from, true);
            pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            Engine.SetMouse(to, true);
            pressed.SendMessage("OnDrag", new Vector2(to.x - from.x, to.y - from.y), SendMessageOptions.DontRequireReceiver);
            Engine.SetMouse(to, false);
            pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Typing into the text field NAME: a click on it (leaving the field selected before), TEXT typed, then Return; runs the frames that take it.</summary>
        public float Type(string text)
        {
            string[] parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            GameObject field = parts.Length > 0 ? Active(parts[0]) : null;
            UIInput input = field != null ? field.GetComponent<UIInput>() : null;
            if (input == null)
            {
                _print("type: no active text field " + text);
                return 0f;
            }
            foreach (UIInput other in UnityEngine.Object.FindObjectsOfType<UIInput>())
            {
                if (other != input)
                {
                    other.selected = false;
                }
            }
            input.selected = true;
            field.SendMessage("OnInput", parts.Length > 1 ? parts[1] : string.Empty, SendMessageOptions.DontRequireReceiver);
            Engine.PressKey(KeyCode.Return);
            return 2f * Program.FrameTime;
        }

        /// <summary>Picks ITEM in the drop-down list NAME, as a click on the list and then on the item does.</summary>
        public void Choose(string text)
        {
            string[] parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            GameObject o = parts.Length > 0 ? Active(parts[0]) : null;
            UIPopupList list = o != null ? o.GetComponent<UIPopupList>() : null;
            if (list == null)
            {
                _print("choose: no active list " + text);
                return;
            }
            if (parts.Length < 2 || !list.items.Contains(parts[1]))
            {
                _print("choose: " + parts[0] + " lists " + string.Join(", ", list.items));
                return;
            }
            list.selection = parts[1];
        }

        /// <summary>The active object NAME, or with NAME#N the Nth active object so named (e.g. a list's rows).</summary>
        private static GameObject Active(string name)
        {
            int hash = name.LastIndexOf('#');
            return hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth)
                ? Engine.SceneObjects.Where(o => o.activeInHierarchy && o.name == name.Substring(0, hash)).ElementAtOrDefault(nth - 1)
                : GameObject.Find(name);
        }

        /// <summary>A UI camera is in the scene but none is on: taps do not reach the UI.</summary>
        private static bool UiCameraOff()
        {
            return Engine.SceneObjects.Any(o => o.activeInHierarchy && o.GetComponent<UICamera>() != null)
                && !Engine.SceneObjects.Any(o => o.activeInHierarchy && o.GetComponent<UICamera>() != null && o.GetComponent<UICamera>().enabled);
        }

        /// <summary>
        /// No tap reaches O while the UI camera is off, nor when O's own collider is off or `look` would
        /// not show it; COMMAND then says so in one line.
        /// </summary>
        private bool Refused(string command, string name, GameObject o)
        {
            Collider collider = o.GetComponent<Collider>();
            string reason = UiCameraOff() ? "ignored, the UI camera is off"
                : collider != null && !collider.enabled || Collapsed(o.transform) ? "not delivered, " + name + " has its collider off or is not shown"
                : null;
            if (reason != null)
            {
                _print(command + ": " + reason);
            }
            return reason != null;
        }

        /// <summary>Sends METHOD (with an int or string value) to the scene controller, or to the active object NAME.</summary>
        public void Call(string text)
        {
            string[] parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string method = parts[0];
            GameObject target;
            int dot = method.LastIndexOf('.');
            if (dot > 0)
            {
                target = GameObject.Find(method.Substring(0, dot));
                method = method.Substring(dot + 1);
            }
            else
            {
                Norveren.SceneController controller = Norveren.SceneController.GetInstance();
                target = controller != null ? controller.gameObject : null;
            }
            if (target == null)
            {
                _print("call: no target for " + text);
                return;
            }
            if (parts.Length == 1)
            {
                target.SendMessage(method, SendMessageOptions.RequireReceiver);
                return;
            }
            int number;
            if (int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                target.SendMessage(method, number, SendMessageOptions.RequireReceiver);
            }
            else
            {
                target.SendMessage(method, parts[1], SendMessageOptions.RequireReceiver);
            }
        }

        /// <summary>Prints the scene's name and the texts of its active labels.</summary>
        public void Look()
        {
            _print("scene: " + Application.loadedLevelName);
            foreach (string text in Texts())
            {
                _print("  " + text);
            }
        }

        public static List<string> Texts()
        {
            List<string> texts = new List<string>();
            foreach (GameObject o in Engine.SceneObjects.ToList())
            {
                if (o == null || !o.activeInHierarchy)
                {
                    continue;
                }
                UILabel label = o.GetComponent<UILabel>();
                if (label != null && label.enabled && !string.IsNullOrEmpty(label.text) && !Collapsed(o.transform))
                {
                    texts.Add(o.name + ": " + label.text.Replace("\n", " "));
                }
            }
            return texts;
        }

        /// <summary>Under an object shrunk to almost nothing and not growing, as a dialog hidden by shrinking is, or under a switched-off panel: not seen.</summary>
        private static bool Collapsed(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (Mathf.Abs(t.localScale.x) < 0.01f && t.GetComponent<iTween>() == null || t.GetComponent<UIPanel>() != null && !t.GetComponent<UIPanel>().enabled)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
