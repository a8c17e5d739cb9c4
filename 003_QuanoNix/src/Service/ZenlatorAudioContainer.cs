/*
 * Plays an audio asset on a child AudioSource once it has been downloaded, and raises a
 * MediaFinish event each time playback reaches the end. Init stores the asset as JSON in
 * serialized fields. Start rebuilds the asset from that JSON, configures the source, requests the
 * download and then loads the local file through UnityWebRequestMultimedia. Play, Pause, Stop and
 * Toggle act only after loading has finished, and they share one end-watching coroutine, which
 * each of them restarts or cancels so that at most one is pending.
 */
using System;
using System.IO;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace QuanoNix.Service
{
    public class ZenlatorAudioContainer : MonoBehaviour
    {
        /// <summary>
        /// These fields are written by Init and read back in Start, and they are hidden from the
        /// inspector.
        /// </summary>
        [SerializeField, HideInInspector]
        private string _serializedAsset;
        [SerializeField, HideInInspector]
        private string _containerType;
        [SerializeField, HideInInspector]
        private string _containerOid;
        [SerializeField, HideInInspector]
        private bool _autoPlay;
        [SerializeField, HideInInspector]
        private bool _positional;
        [SerializeField, HideInInspector]
        private bool _loop;

        private AudioSource _audioSource;
        
        // Audio state
        private bool _ready;
        /// <summary>
        /// The end-watching coroutine is tracked here so that Play, Pause, Stop and Toggle can
        /// cancel it; _ready above becomes true once the load attempt finishes, even if it failed.
        /// </summary>
        private Coroutine _endCoroutine;

        public void Init(Asset audioAsset, string containerType, string containerOid, bool autoPlay, bool positional, bool loop)
        {
            // Only an Audio asset is kept, and any other type is serialized as null.
            var asset = audioAsset.Type == AssetType.Audio ? audioAsset : null;

            _serializedAsset = JsonMapper.ToJson(asset);
            _containerType = containerType;
            _containerOid = containerOid;
            _autoPlay = autoPlay;
            _positional = positional;
            _loop = loop;
        }

        public void Start()
        {
            // Depends on Init having stored _serializedAsset beforehand, because the asset is
            // rebuilt only from that JSON.
            var asset = JsonMapper.ToObject<Asset>(_serializedAsset);

            _audioSource = GetComponentInChildren<AudioSource>();
            // Playback must wait until the clip has loaded, so it is started later by _autoPlay or
            // by Play.
            _audioSource.playOnAwake = false;
            _audioSource.loop = _loop;
            // A blend of 1 makes the source fully 3D, and 0 makes it 2D.
            _audioSource.spatialBlend = _positional ? 1 : 0;
            
            _ready = false;
            ZenlatorAssetDownloader.Instance.DownloadAsset(asset, _containerType, _containerOid, () =>
            {
                var filePath = Path.Combine(
                    ZenlatorAssetLoader.Instance.AssetDir,
                    asset.Oid,
                    asset.Filename);

                if (!filePath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    filePath = $"file://{filePath}";
                }

                var audioType = GetAudioType(asset);
                // _ready is set even when loading failed, and autoplay then runs against whatever
                // clip the source holds.
                StartCoroutine(LoadAudio(_audioSource, filePath, audioType, () =>
                {
                    _ready = true;
                    
                    // Should we trigger autoplay?
                    if (_autoPlay)
                    {
                        Play();
                    }
                }));
            });
        }

        private static AudioType GetAudioType(Asset asset)
        {
            // Takes the text after the last dot; a name with no dot uses the whole name, because
            // LastIndexOf returns -1 and adding 1 gives 0. mp3, ogg and wav are matched ignoring
            // case, and anything else maps to UNKNOWN.
            var extension = asset.Filename.Substring(asset.Filename.LastIndexOf('.') + 1);

            if (extension.Equals("mp3", StringComparison.OrdinalIgnoreCase))
            {
                return AudioType.MPEG;
            }

            if (extension.Equals("ogg", StringComparison.CurrentCultureIgnoreCase))
            {
                return AudioType.OGGVORBIS;
            }

            if (extension.Equals("wav", StringComparison.CurrentCultureIgnoreCase))
            {
                return AudioType.WAV;
            }

            return AudioType.UNKNOWN;
        }
        
        private System.Collections.IEnumerator LoadAudio(AudioSource source, string url, AudioType audioType, System.Action onDone)
        {
            using (var www = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
            {
                yield return www.SendWebRequest();

                // Only a network error skips GetContent; onDone runs on both paths, so the
                // component leaves the loading state either way.
                if (www.isNetworkError)
                {
                    onDone();
                }
                else
                {
                    var audioClip = DownloadHandlerAudioClip.GetContent(www);
                    if (audioClip) source.clip = audioClip;
                    onDone();
                }
            }
        }

        /// <summary>
        /// Before loading finishes, a call does nothing unless force is set, which turns on
        /// _autoPlay so playback starts as soon as loading completes.
        /// </summary>
        public void Play(bool force = false)
        {
            if (_audioSource != null)
            {
                if (_ready)
                {
                    _audioSource.Play();

                    // Cancels the earlier watcher so that only one MediaFinish is pending after a
                    // restart.
                    if (_endCoroutine != null)
                    {
                        StopCoroutine(_endCoroutine);
                    }
                    
                    _endCoroutine = StartCoroutine(WaitForAudioEnd());
                }
                else
                {
                    if (force)
                    {
                        _autoPlay = true;
                    }
                }
            }
        }
        
        public void Pause()
        {
            if (_audioSource != null && _ready)
            {
                _audioSource.Pause();
                
                // Cancelling the watcher means no MediaFinish fires for paused playback; Toggle or
                // Play arms a new one.
                if (_endCoroutine != null)
                {
                    StopCoroutine(_endCoroutine);
                    _endCoroutine = null;
                }
            }
        }

        public void Stop()
        {
            if (_audioSource != null && _ready)
            {
                _audioSource.Stop();
                
                // A stopped clip raises no MediaFinish.
                if (_endCoroutine != null)
                {
                    StopCoroutine(_endCoroutine);
                    _endCoroutine = null;
                }
            }
        }
        
        public void Toggle()
        {
            if (_audioSource != null && _ready)
            {
                if (_audioSource.isPlaying)
                {
                    _audioSource.Pause();
                    
                    if (_endCoroutine != null)
                    {
                        StopCoroutine(_endCoroutine);
                        _endCoroutine = null;
                    }
                }
                else
                {
                    // A time above zero means a paused position, which UnPause resumes; at zero
                    // the clip plays from the start.
                    if (_audioSource.time > 0)
                    {
                        _audioSource.UnPause();                        
                    }
                    else
                    {
                        _audioSource.Play();
                    }
                    
                    if (_endCoroutine != null)
                    {
                        StopCoroutine(_endCoroutine);
                        _endCoroutine = null;
                    }
                    _endCoroutine = StartCoroutine(WaitForAudioEnd());                    
                }
            }
        }

        private System.Collections.IEnumerator WaitForAudioEnd()
        {
            // A clip that failed to load counts as zero length, so the event still fires once.
            yield return new WaitForSeconds(_audioSource.clip != null ? _audioSource.clip.length - _audioSource.time : 0);

            // Looks up the owner objects that are passed along with MediaFinish to the event
            // manager.
            var target = gameObject.FindOwnerTargetObject();
            var element = gameObject.FindOwnerElementObject();
                    
            ZenlatorEventManager.Instance.TriggerEvent(target, element, QuanoNix.Model.EventType.MediaFinish);

            // A loop arms a new watcher for each pass, so MediaFinish fires once per loop; without
            // a clip it fires only once.
            if (_loop && _audioSource.clip != null)
            {
                _endCoroutine = StartCoroutine(WaitForAudioEnd());
            }
        }
    }
}
