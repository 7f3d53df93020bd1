// The start's typed commands: press, call, key, wait, look, quit.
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
            }
            _print("unknown command: " + words[0]);
            return 0f;
        }

        /// <summary>A tap on the active object NAME (NAME#N: the Nth active object so named, e.g. a list's rows), delivered as NGUI does.</summary>
        public void Press(string name)
        {
            int hash = name.LastIndexOf('#');
            GameObject target = hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth)
                ? Engine.SceneObjects.Where(o => o.activeInHierarchy && o.name == name.Substring(0, hash)).ElementAtOrDefault(nth - 1)
                : GameObject.Find(name);
            if (target == null)
            {
                _print("press: no active object " + name);
                return;
            }
            if (Engine.SceneObjects.Any(o => o.activeInHierarchy && o.GetComponent<UICamera>() != null)
                && !Engine.SceneObjects.Any(o => o.activeInHierarchy && o.GetComponent<UICamera>() != null && o.GetComponent<UICamera>().enabled))
            {
                _print("press: ignored, the UI camera is off");
                return;
            }
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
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

        /// <summary>Under an object scaled to almost nothing, as a dialog hidden by shrinking is: not seen.</summary>
        private static bool Collapsed(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (Mathf.Abs(t.localScale.x) < 0.01f)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
