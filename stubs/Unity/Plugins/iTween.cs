// Stand-in of the iTween tweening plugin: MoveTo/ScaleTo/ValueTo really tween over time and call back by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One running tween, added as a component to the object it animates. It removes itself when it
/// ends or is stopped.
/// </summary>
public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only three of iTween's ease types exist here. Any other name, such as easeInOutQuad, finds
    /// no match in ToEaseType and falls back to easeOutExpo.
    /// </summary>
    public enum EaseType
    {
        linear,
        spring,
        easeOutExpo
    }

    private enum Kind
    {
        Move,
        Scale,
        Value
    }

    private static readonly List<iTween> _tweens = new List<iTween>();

    private Kind _kind;
    private Hashtable _args;
    private string _name;
    private float _duration = 1f;
    private float _delayLeft;
    private EaseType _easeType = EaseType.easeOutExpo;
    private bool _ignoreTimeScale;
    private bool _isLocal;
    private float _lastRealTime;
    private bool _started;
    private bool _finished;
    private float _elapsed;

    private Vector3 _fromVector;
    private Vector3 _toVector;
    private float _fromFloat;
    private float _toFloat;
    private bool _valueIsVector;

    //--------------------  PUBLIC API  --------------------

    /// <summary>
    /// Pairs the arguments as key, value, key, value...
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            // An odd argument count gives an empty table here, while iTween's own Hash logs an
            // error and returns null.
            Debug.LogError("iTween.Hash: an odd number of arguments was given");
            return table;
        }

        for (int i = 0; i < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>
    /// Moves the object's position (world, or local with "islocal") to "position".
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    /// <summary>
    /// Scales the object's localScale to "scale".
    /// </summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    /// <summary>
    /// Tweens a value from "from" to "to" and sends it to "onupdate" each frame.
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Value, args);
    }

    /// <summary>
    /// Stops every tween in the scene without completing it.
    /// </summary>
    public static void Stop()
    {
        foreach (iTween tween in _tweens.ToArray())
        {
            if (tween != null)
            {
                tween.Kill();
            }
        }
        _tweens.RemoveAll(tween => tween == null);
    }

    /// <summary>
    /// Stops every tween started with this "name", without completing it.
    /// </summary>
    public static void StopByName(string name)
    {
        foreach (iTween tween in _tweens.ToArray())
        {
            if (tween != null && tween._name == name)
            {
                tween.Kill();
            }
        }
        _tweens.RemoveAll(tween => tween == null);
    }

    //--------------------  SET UP  --------------------

    private static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null)
        {
            Debug.LogError("iTween: the target object is missing");
            return;
        }

        iTween tween = target.AddComponent<iTween>();
        tween.Configure(kind, args ?? new Hashtable());
        _tweens.Add(tween);
    }

    private void Configure(Kind kind, Hashtable args)
    {
        _kind = kind;
        _args = args;
        _name = Get(args, "name") as string;
        // Only "time" sets the length here. iTween also reads "speed" and "looptype", which this
        // stub ignores, so every tween runs once over "time" seconds (1 by default).
        _duration = ToFloat(Get(args, "time"), 1f);
        _delayLeft = ToFloat(Get(args, "delay"), 0f);
        _ignoreTimeScale = ToBool(Get(args, "ignoretimescale"));
        _isLocal = ToBool(Get(args, "islocal"));
        _easeType = ToEaseType(Get(args, "easetype"));
        _lastRealTime = Time.realtimeSinceStartup;
    }

    //--------------------  LIFE CYCLE  --------------------

    private void Update()
    {
        if (_finished)
        {
            return;
        }
        if (_args == null)
        {
            // A copy made along with its object (Instantiate) has no tween to run.
            Kill();
            return;
        }

        float delta = NextDelta();

        if (!_started)
        {
            _delayLeft -= delta;
            if (_delayLeft > 0f)
            {
                return;
            }
            Begin();
            if (_duration <= 0f)
            {
                Complete();
            }
            return;
        }

        _elapsed += delta;
        if (_elapsed >= _duration)
        {
            Complete();
            return;
        }

        Apply(Ease(_easeType, _elapsed / _duration));
    }

    private void OnDestroy()
    {
        _tweens.Remove(this);
    }

    private float NextDelta()
    {
        if (!_ignoreTimeScale)
        {
            return Time.deltaTime;
        }

        float now = Time.realtimeSinceStartup;
        float delta = Math.Max(0f, now - _lastRealTime);
        _lastRealTime = now;
        return delta;
    }

    /// <summary>
    /// Reads the start and end values once the delay is over. A newer move or scale on the same
    /// object replaces the one already running there.
    /// </summary>
    private void Begin()
    {
        _started = true;
        _elapsed = 0f;

        if (_kind != Kind.Value)
        {
            foreach (iTween other in _tweens.ToArray())
            {
                if (other != null && other != this && other.gameObject == gameObject
                    && other._started && !other._finished && other._kind == _kind)
                {
                    other.Kill();
                }
            }
        }

        switch (_kind)
        {
            case Kind.Move:
                _fromVector = _isLocal ? transform.localPosition : transform.position;
                _toVector = ToVector(Get(_args, "position"), _fromVector, false);
                break;
            case Kind.Scale:
                _fromVector = transform.localScale;
                _toVector = ToVector(Get(_args, "scale"), _fromVector, true);
                break;
            case Kind.Value:
                object from = Get(_args, "from");
                object to = Get(_args, "to");
                // Only float and Vector3 values tween here, while iTween's ValueTo also handles
                // Vector2, Color and Rect. Those types are not IConvertible, so ToFloat catches
                // the InvalidCastException and uses 0: a Vector2 "from" of (3, 4) tweens from 0.
                _valueIsVector = from is Vector3 || to is Vector3;
                if (_valueIsVector)
                {
                    _fromVector = from is Vector3 ? (Vector3)from : Vector3.zero;
                    _toVector = to is Vector3 ? (Vector3)to : Vector3.zero;
                }
                else
                {
                    _fromFloat = ToFloat(from, 0f);
                    _toFloat = ToFloat(to, 0f);
                }
                break;
        }
    }

    private void Apply(float t)
    {
        switch (_kind)
        {
            case Kind.Move:
                Vector3 position = Lerp(_fromVector, _toVector, t);
                if (_isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
                // Move and scale updates reach "onupdate" with no argument in this stub, whereas
                // iTween passes "onupdateparams", a key this stub never reads.
                SendUpdate(null);
                break;
            case Kind.Scale:
                transform.localScale = Lerp(_fromVector, _toVector, t);
                SendUpdate(null);
                break;
            case Kind.Value:
                if (_valueIsVector)
                {
                    SendUpdate(Lerp(_fromVector, _toVector, t));
                }
                else
                {
                    SendUpdate(_fromFloat + (_toFloat - _fromFloat) * t);
                }
                break;
        }
    }

    /// <summary>
    /// Puts the exact end value in place, then calls "oncomplete" and removes the tween.
    /// </summary>
    private void Complete()
    {
        switch (_kind)
        {
            case Kind.Move:
                if (_isLocal)
                {
                    transform.localPosition = _toVector;
                }
                else
                {
                    transform.position = _toVector;
                }
                SendUpdate(null);
                break;
            case Kind.Scale:
                transform.localScale = _toVector;
                SendUpdate(null);
                break;
            case Kind.Value:
                SendUpdate(_valueIsVector ? (object)_toVector : _toFloat);
                break;
        }

        _finished = true;
        _tweens.Remove(this);

        string method = Get(_args, "oncomplete") as string;
        if (!string.IsNullOrEmpty(method))
        {
            Send(Get(_args, "oncompletetarget") as GameObject, method, Get(_args, "oncompleteparams"));
        }

        if (this != null)
        {
            Destroy(this);
        }
    }

    private void Kill()
    {
        _finished = true;
        _tweens.Remove(this);
        Destroy(this);
    }

    //--------------------  CALLBACKS  --------------------

    private void SendUpdate(object value)
    {
        string method = Get(_args, "onupdate") as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }

        Send(Get(_args, "onupdatetarget") as GameObject, method, value);
    }

    private void Send(GameObject receiver, string method, object value)
    {
        GameObject target = receiver != null ? receiver : gameObject;
        if (target == null)
        {
            return;
        }

        if (value == null)
        {
            target.SendMessage(method);
        }
        else
        {
            target.SendMessage(method, value);
        }
    }

    //--------------------  EASING  --------------------

    private static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.linear:
                return t;
            // This curve is not iTween's spring formula, so the values between start and end
            // differ from the plugin's. It still gives exactly 1 at t = 1, because cos(2.5π) is 0.
            case EaseType.spring:
                // Overshoots the end a little and settles on it.
                return (float)(1.0 - Math.Exp(-6.0 * t) * Math.Cos(2.5 * Math.PI * t));
            default:
                return t >= 1f ? 1f : (float)(1.0 - Math.Pow(2.0, -10.0 * t));
        }
    }

    private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * t;
    }

    //--------------------  ARGUMENTS  --------------------

    private static object Get(Hashtable args, string key)
    {
        if (args.ContainsKey(key))
        {
            return args[key];
        }

        foreach (DictionaryEntry entry in args)
        {
            string name = entry.Key as string;
            if (name != null && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
            {
                return entry.Value;
            }
        }
        return null;
    }

    private static float ToFloat(object value, float fallback)
    {
        if (value == null)
        {
            return fallback;
        }

        try
        {
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return fallback;
        }
        catch (InvalidCastException)
        {
            return fallback;
        }
    }

    private static bool ToBool(object value)
    {
        if (value is bool flag)
        {
            return flag;
        }
        if (value is string text)
        {
            bool parsed;
            return bool.TryParse(text, out parsed) && parsed;
        }
        return false;
    }

    private static EaseType ToEaseType(object value)
    {
        if (value is EaseType easeType)
        {
            return easeType;
        }

        EaseType parsed;
        if (value is string text && Enum.TryParse(text, true, out parsed))
        {
            return parsed;
        }
        return EaseType.easeOutExpo;
    }

    /// <summary>
    /// A Transform stands for its position (or its localScale when tweening a scale).
    /// </summary>
    private static Vector3 ToVector(object value, Vector3 fallback, bool isScale)
    {
        if (value is Vector3 vector)
        {
            return vector;
        }
        Transform reference = value as Transform;
        if (reference != null)
        {
            return isScale ? reference.localScale : reference.position;
        }
        return fallback;
    }
}
