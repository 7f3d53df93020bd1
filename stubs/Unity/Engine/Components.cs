// Part of the stand-in of the Unity engine: sound, animation and rendering components that only keep their state.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Plays nothing; isPlaying tells whether Play was called (with a clip) since the last Stop or Pause.
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip _clip;

        [SerializeField]
        private float _volume = 1f;

        private bool _playing;

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public void Play()
        {
            _playing = (object)_clip != null;
        }

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Stop()
        {
            _playing = false;
        }

        public void Pause()
        {
            _playing = false;
        }
    }

    // Keeps the parameters it is given. A clip's animation events, which the controller asset would
    // hold, are added with AddEvent: setting that parameter (a trigger, or a bool to true) calls the
    // function on the object's behaviours that have it, that many seconds of game time later.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _parameters = new Dictionary<string, bool>();

        [SerializeField]
        private List<ClipEvent> _events = new List<ClipEvent>();

        public void AddEvent(string parameter, float seconds, string function)
        {
            _events.Add(new ClipEvent { parameter = parameter, seconds = seconds, function = function });
        }

        public void SetTrigger(string name)
        {
            _parameters[name] = true;
            RaiseEvents(name);
        }

        public void SetBool(string name, bool value)
        {
            _parameters[name] = value;
            if (value)
            {
                RaiseEvents(name);
            }
        }

        private void RaiseEvents(string parameter)
        {
            foreach (ClipEvent clipEvent in _events)
            {
                if (clipEvent.parameter != parameter)
                {
                    continue;
                }
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (behaviour.GetType().GetMethod(clipEvent.function, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
                    {
                        behaviour.Invoke(clipEvent.function, clipEvent.seconds);
                    }
                }
            }
        }

        [System.Serializable]
        private class ClipEvent
        {
            public string parameter;
            public float seconds;
            public string function;
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material _sharedMaterial = new Material();

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }
    }

    // Linear between its keys; 0 without keys.
    [System.Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private List<Vector2> _keys = new List<Vector2>();

        public int AddKey(float time, float value)
        {
            int index = _keys.FindIndex(k => k.x > time);
            index = index < 0 ? _keys.Count : index;
            _keys.Insert(index, new Vector2(time, value));
            return index;
        }

        public float Evaluate(float time)
        {
            if (_keys.Count == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].x)
            {
                return _keys[0].y;
            }
            for (int i = 1; i < _keys.Count; i++)
            {
                if (time <= _keys[i].x)
                {
                    Vector2 a = _keys[i - 1];
                    Vector2 b = _keys[i];
                    return b.x == a.x ? b.y : a.y + (b.y - a.y) * (time - a.x) / (b.x - a.x);
                }
            }
            return _keys[_keys.Count - 1].y;
        }
    }
}
