// Stand-in for the engine's audio, video and legacy animation: playback is kept as plain state, nothing is decoded or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN,
        MPEG,
        OGGVORBIS,
        WAV
    }

    public class AudioClip : Object
    {
        internal AudioClip(float length)
        {
            this.length = length;
        }

        /// <summary>Seconds, read from a WAV header; 0 for other formats.</summary>
        public float length { get; }

        /// <summary>The play time a WAV file's header gives ("fmt " byte rate, "data" size), else 0.</summary>
        internal static float WavLength(byte[] bytes)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return 0f;
            }
            int byteRate = 0;
            for (int at = 12; at + 8 <= bytes.Length; at += 8 + ((BitConverter.ToInt32(bytes, at + 4) + 1) & ~1))
            {
                string chunk = Encoding.ASCII.GetString(bytes, at, 4);
                if (chunk == "fmt " && at + 16 <= bytes.Length)
                {
                    byteRate = BitConverter.ToInt32(bytes, at + 16);
                }
                else if (chunk == "data")
                {
                    return byteRate > 0 ? (float)BitConverter.ToUInt32(bytes, at + 4) / byteRate : 0f;
                }
            }
            return 0f;
        }
    }

    /// <summary>
    /// Keeps a play clock on Time.time: time runs while playing and a clip with a known length stops
    /// at its end unless it loops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _offset;
        private float _since;

        public AudioClip clip { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool loop { get; set; }

        public float spatialBlend { get; set; }

        public bool isPlaying => _playing && !Ended;

        public float time
        {
            get
            {
                if (Ended)
                {
                    return 0f;
                }
                float length = clip != null ? clip.length : 0f;
                return loop && length > 0f ? Elapsed % length : Elapsed;
            }
        }

        private float Elapsed => _offset + (_playing ? Time.time - _since : 0f);

        private bool Ended => !loop && clip != null && clip.length > 0f && Elapsed >= clip.length;

        public void Play()
        {
            _offset = 0f;
            _since = Time.time;
            _playing = true;
        }

        public void Pause()
        {
            _offset = time;
            _playing = false;
        }

        public void UnPause()
        {
            if (!_playing)
            {
                _since = Time.time;
                _playing = true;
            }
        }

        public void Stop()
        {
            _offset = 0f;
            _playing = false;
        }
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2
    }

    public enum PlayMode
    {
        StopAll = 4
    }

    public class AnimationState
    {
        public WrapMode wrapMode { get; set; } = WrapMode.Once;
    }

    /// <summary>Legacy animation: remembers which clip plays; clips have no content, so a state is made for any name.</summary>
    public class Animation : Behaviour
    {
        private Dictionary<string, AnimationState> _states;
        private string _playing;

        public bool playAutomatically { get; set; } = true;

        public bool isPlaying => _playing != null;

        public AnimationState this[string name]
        {
            get
            {
                _states = _states ?? new Dictionary<string, AnimationState>();
                AnimationState state;
                if (!_states.TryGetValue(name, out state))
                {
                    _states[name] = state = new AnimationState();
                }
                return state;
            }
        }

        public bool Play()
        {
            _playing = "";
            return true;
        }

        public bool Play(string animation, PlayMode mode)
        {
            _playing = animation;
            return true;
        }

        public bool IsPlaying(string name)
        {
            return _playing == name;
        }

        public void Stop()
        {
            _playing = null;
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    /// <summary>Plays nothing: Prepare makes isPrepared true from the next frame on, Play/Pause/Stop set isPlaying.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private int _preparedFrame = -1;
        private string _url;

        public event EventHandler loopPointReached;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }

        /// <summary>Setting another url drops the preparation.</summary>
        public string url
        {
            get => _url;
            set
            {
                _url = value;
                _preparedFrame = -1;
                isPlaying = false;
            }
        }

        public bool isLooping { get; set; }

        public bool isPrepared => _preparedFrame >= 0 && Time.frameCount >= _preparedFrame;

        public bool isPlaying { get; private set; }

        public void Prepare()
        {
            if (_preparedFrame < 0)
            {
                _preparedFrame = Time.frameCount + 1;
            }
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            _preparedFrame = -1;
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Keeps the body and makes an AudioClip of it when asked.</summary>
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly MemoryStream _body = new MemoryStream();
        private AudioClip _clip;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
        }

        public override byte[] data => _body.ToArray();

        /// <summary>Null when no body arrived.</summary>
        public AudioClip audioClip
        {
            get
            {
                if (ReferenceEquals(_clip, null) && _body.Length > 0)
                {
                    _clip = new AudioClip(AudioClip.WavLength(data));
                }
                return _clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }

        internal override bool Receive(byte[] buffer, int length)
        {
            _body.Write(buffer, 0, length);
            return true;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }
}
