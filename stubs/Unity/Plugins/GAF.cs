// Stand-in of the GAF baked Flash animation plugin: clips play named sequences over game time and raise their start/stop/goto events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GAFInternal.Core
{
    /// <summary>
    /// What the clip events hand to their listeners.
    /// </summary>
    public interface IGAFMovieClip
    {
    }
}

namespace GAF.Core
{
    using GAFInternal.Core;

    public enum GAFWrapMode
    {
        Once,
        Loop
    }

    /// <summary>
    /// Playback settings of a clip.
    /// </summary>
    [Serializable]
    public class GAFAnimationPlayerSettings
    {
        public uint targetFPS = 30;
        public bool hasIndividualMaterial;
    }

    /// <summary>
    /// A clip component. Nothing is drawn: it keeps the current sequence and frame, advances them
    /// at settings.targetFPS on game time, and raises on_start_play when playback starts and
    /// on_stop_play when it stops (by stop(), gotoAndStop() or a Once sequence reaching its end).
    /// </summary>
    public class GAFBakedMovieClip : MonoBehaviour, IGAFMovieClip
    {
        public GAFAnimationPlayerSettings settings = new GAFAnimationPlayerSettings();

        public event Action<IGAFMovieClip> on_start_play;
        public event Action<IGAFMovieClip> on_stop_play;
        public event Action<IGAFMovieClip> on_goto;

        [SerializeField] private List<Sequence> _sequences = new List<Sequence>();
        private string _sequence = string.Empty;
        private uint _frame = 1;
        private float _frameTime;
        private bool _isPlaying;
        private GAFWrapMode _wrapMode = GAFWrapMode.Loop;

        /// <summary>
        /// Names a sequence and its length in frames; the clip asset would hold these. A sequence
        /// that was never added lasts one frame.
        /// </summary>
        public void AddSequence(string sequenceName, uint frameCount)
        {
            _sequences.RemoveAll(sequence => sequence.name == sequenceName);
            Sequence added = new Sequence();
            added.name = sequenceName;
            added.frameCount = Math.Max(1u, frameCount);
            _sequences.Add(added);
        }

        public void setAnimationWrapMode(GAFWrapMode mode)
        {
            _wrapMode = mode;
        }

        /// <summary>
        /// Goes to the first frame of the sequence, and plays it when asked to.
        /// </summary>
        public void setSequence(string sequenceName, bool playImmediately)
        {
            _sequence = sequenceName ?? string.Empty;
            _frame = 1;
            _frameTime = 0f;

            if (playImmediately)
            {
                play();
            }
        }

        public void play()
        {
            if (_isPlaying)
            {
                return;
            }

            _isPlaying = true;
            _frameTime = 0f;
            if (on_start_play != null)
            {
                on_start_play(this);
            }
        }

        public void stop()
        {
            if (!_isPlaying)
            {
                return;
            }

            _isPlaying = false;
            if (on_stop_play != null)
            {
                on_stop_play(this);
            }
        }

        /// <summary>
        /// Stops playback and shows the given frame of the current sequence.
        /// </summary>
        public void gotoAndStop(uint frameNumber)
        {
            stop();
            _frame = Math.Min(Math.Max(1u, frameNumber), CurrentLength());
            _frameTime = 0f;
            if (on_goto != null)
            {
                on_goto(this);
            }
        }

        public bool isPlaying()
        {
            return _isPlaying;
        }

        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }

            float frameDuration = 1f / Math.Max(1u, settings != null ? settings.targetFPS : 1u);
            _frameTime += Time.deltaTime;

            while (_isPlaying && _frameTime >= frameDuration)
            {
                _frameTime -= frameDuration;

                if (_frame < CurrentLength())
                {
                    _frame++;
                }
                else if (_wrapMode == GAFWrapMode.Loop)
                {
                    _frame = 1;
                }
                else
                {
                    stop();
                }
            }
        }

        private uint CurrentLength()
        {
            Sequence current = _sequences.Find(sequence => sequence.name == _sequence);
            return current != null ? current.frameCount : 1u;
        }

        /// <summary>
        /// A named run of frames.
        /// </summary>
        [Serializable]
        private class Sequence
        {
            public string name;
            public uint frameCount;
        }
    }
}
