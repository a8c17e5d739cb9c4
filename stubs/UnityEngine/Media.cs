// Stand-in for the engine's audio, video and legacy animation: nothing is decoded, shown or heard, but play clocks run on
// Time.time and end after the length read from the file (WAV header, MP4 moov/mvhd).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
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

    /// <summary>
    /// Draws nothing but keeps the engine's timing. Prepare checks on a worker thread that the url is
    /// reachable (an existing file, as a plain path or file://, or an http(s) URL answering 2xx) and reads
    /// the clip's length from the MP4 header (moov/mvhd; 0 when absent, and then playing never ends).
    /// Update, on the main thread, then makes isPrepared true (on a frame after Prepare) or raises
    /// errorReceived. While prepared and playing the clock runs on Time.time; at the length Update raises
    /// loopPointReached once per pass, and the player starts over when looping or stops otherwise.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private string _url;
        private Task<double> _preparing;
        private int _prepareFrame;
        private bool _prepared;
        private double _length;
        private bool _playing;
        private double _offset;
        private float _since;

        public event EventHandler loopPointReached;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }

        /// <summary>Setting another url stops the player and drops the preparation.</summary>
        public string url
        {
            get => _url;
            set
            {
                _url = value;
                Stop();
            }
        }

        public bool isLooping { get; set; }

        public bool isPrepared => _prepared;

        /// <summary>True from Play (even while still preparing) to Pause, Stop or the end of a pass that does not loop.</summary>
        public bool isPlaying => _playing;

        private double Elapsed => _offset + (_playing && _prepared ? Time.time - _since : 0f);

        public void Prepare()
        {
            if (_preparing == null && !_prepared)
            {
                string target = _url;
                _prepareFrame = Time.frameCount;
                _preparing = Task.Run(() => ReadLengthAsync(target));
            }
        }

        /// <summary>Resumes where Pause left off; before preparation ends it prepares, and the clock starts once prepared.</summary>
        public void Play()
        {
            Prepare();
            if (!_playing)
            {
                _playing = true;
                _since = Time.time;
            }
        }

        public void Pause()
        {
            _offset = Elapsed;
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0;
            _preparing = null;
            _prepared = false;
        }

        private void Update()
        {
            var preparing = _preparing;
            if (preparing != null && preparing.IsCompleted && Time.frameCount > _prepareFrame)
            {
                _preparing = null;
                if (preparing.Status != TaskStatus.RanToCompletion)
                {
                    _playing = false;
                    errorReceived?.Invoke(this, preparing.Exception?.GetBaseException().Message ?? "Cannot read the video");
                    return;
                }
                _length = preparing.Result;
                _prepared = true;
                _since = Time.time;
            }
            if (_playing && _prepared && _length > 0 && Elapsed >= _length)
            {
                if (isLooping)
                {
                    _offset = Elapsed - _length;
                    _since = Time.time;
                }
                else
                {
                    _playing = false;
                    _offset = 0;
                }
                loopPointReached?.Invoke(this);
            }
        }

        /// <summary>The clip's length in seconds; throws when the url cannot be read.</summary>
        private static async Task<double> ReadLengthAsync(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var response = await UnityWebRequest.Client.GetAsync(url).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return Mp4Length(new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)));
                }
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
            using (var file = File.OpenRead(path))
            {
                return Mp4Length(file);
            }
        }

        /// <summary>Duration / timescale of the "mvhd" box inside the top-level "moov" box, else 0.</summary>
        internal static double Mp4Length(Stream stream)
        {
            try
            {
                long start, end;
                if (!FindBox(stream, 0, stream.Length, "moov", out start, out end) || !FindBox(stream, start, end, "mvhd", out start, out end))
                {
                    return 0;
                }
                stream.Position = start;
                int version = stream.ReadByte();
                // After version and flags: creation and modification times (64-bit in version 1), timescale, duration.
                stream.Position = start + (version == 1 ? 20 : 12);
                ulong timescale = ReadBigEndian(stream, 4);
                ulong duration = ReadBigEndian(stream, version == 1 ? 8 : 4);
                return timescale > 0 ? (double)duration / timescale : 0;
            }
            catch (EndOfStreamException)
            {
                return 0;
            }
        }

        /// <summary>Finds a box by type among the boxes from at to end and gives its content's range.</summary>
        private static bool FindBox(Stream stream, long at, long end, string type, out long contentStart, out long contentEnd)
        {
            while (at + 8 <= end)
            {
                stream.Position = at;
                long size = (long)ReadBigEndian(stream, 4);
                var name = new char[4];
                for (int i = 0; i < name.Length; i++)
                {
                    name[i] = (char)ReadBigEndian(stream, 1);
                }
                contentStart = at + 8;
                if (size == 1)
                {
                    size = (long)ReadBigEndian(stream, 8);
                    contentStart += 8;
                }
                else if (size == 0)
                {
                    size = end - at;
                }
                if (size < contentStart - at)
                {
                    break;
                }
                contentEnd = Math.Min(at + size, end);
                if (new string(name) == type)
                {
                    return true;
                }
                at += size;
            }
            contentStart = contentEnd = 0;
            return false;
        }

        private static ulong ReadBigEndian(Stream stream, int count)
        {
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                value = value << 8 | (uint)b;
            }
            return value;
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
