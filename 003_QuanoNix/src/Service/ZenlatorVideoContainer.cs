/*
 * Plays an asset's video on a child VideoPlayer, first downloading it to local storage and falling
 * back to a streaming URL when playback errors persist. Init must run before Start: it stores the
 * asset as JSON and the settings in serialized fields, and Start rebuilds the asset from that
 * JSON, wires player events, reads chroma-key metadata into the material and starts the download.
 * The download callback sets _ready, and both wait coroutines hold until _ready and isPrepared are
 * true. The material tint tracks state: black while loading, DisabledColor when paused, stopped or
 * finished, and white while playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.Video;

namespace QuanoNix.Service
{
    public class ZenlatorVideoContainer : MonoBehaviour
    {   
        private readonly Color DisabledColor = new Color(0.8f, 0.8f, 0.8f);
        /// <summary>
        /// Counts completed downloads. After two, a playback error switches to the streaming URL
        /// instead of downloading again.
        /// </summary>
        private const int MaxDownloadAttempts = 2;
        private const float DefaultThreshold = 0.65f;
        private const float DefaultSlope = 0.63f;
        
        [SerializeField]
        private List<GameObject> _hideOnPlay;
        [SerializeField]
        private List<GameObject> _showOnPause;
        [SerializeField]
        private List<GameObject> _showOnInit;
        [SerializeField]
        [HideInInspector]
        private string _serializedAsset;
        [SerializeField]
        [HideInInspector]
        private string _containerType;
        [SerializeField]
        [HideInInspector]
        private string _containerOid;
        [SerializeField]
        [HideInInspector]
        private string _url;
        [SerializeField] 
        [HideInInspector] 
        private bool _autoPlay;
        [SerializeField]
        [HideInInspector]
        private bool _positional;
        [SerializeField]
        [HideInInspector]
        private bool _loop;

        private VideoPlayer _video;
        private Asset _asset;
        private bool _ready;
        private int _attempts;
        private Material _material;
        private VideoType _videoType = VideoType.Unknown;
        /// <summary>
        /// The four shader properties read and write named parameters on _material, so they are
        /// usable only once Start has assigned it.
        /// </summary>
        private Color keyingColor
        {
	        get => _material.GetColor("_keyingColor"); 
	        set => _material.SetColor("_keyingColor", value);
        }
        
        private float slope {
	        get => _material.GetFloat("_slope"); 
	        set => _material.SetFloat("_slope", value);
        }
        
        private float thresh
        {
	        get => _material.GetFloat("_thresh"); 
	        set => _material.SetFloat("_thresh", value);
        }
        
        private bool shaderEnabled
        {
	        get => _material.GetInt("_enabled") != 0; 
	        set => _material.SetInt("_enabled", value ? 1 : 0);
        }
        
        public void Init(Asset videoAsset, string containerType, string containerOid, bool autoPlay, bool positional, bool loop)
        {
            var asset = videoAsset.Type == AssetType.Video ? videoAsset : null;
            
            // The streaming URL carries the current auth token and container identifiers.
            // OnErrorReceived uses it only after local downloads have failed.
            _url = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/converted/video.mp4?token={ZenlatorAuthManager.Instance.Token}&containerType={containerType}&containerOid={containerOid}";
            // The asset is kept as a JSON string in a serialized field, and Start deserializes it
            // into _asset.
            _serializedAsset = JsonMapper.ToJson(asset);
            _containerOid = containerOid;
            _containerType = containerType;
            _autoPlay = autoPlay;
            _positional = positional;
            _loop = loop;
        }

        public void Start()
        {
            _asset = JsonMapper.ToObject<Asset>(_serializedAsset);
            _video = GetComponentInChildren<VideoPlayer>();
            _video.isLooping = _loop;
            // A blend of 1 makes the audio fully 3D for positional video, and 0 makes it 2D.
            _video.GetComponent<AudioSource>().spatialBlend = _positional ? 1 : 0;
            // Raises MediaFinish for the owning target and element each time the end is reached,
            // including every pass of a looping video.
            _video.loopPointReached += (source) =>
            {
	            var targetGameObject = gameObject.FindOwnerTargetObject();
	            var elementGameObject = gameObject.FindOwnerElementObject();
	            ZenlatorEventManager.Instance.TriggerEvent(targetGameObject, elementGameObject, Model.EventType.MediaFinish);
            };
            _video.errorReceived += OnErrorReceived;
            // Renderer.material returns a per-renderer instance, which OnDestroy destroys.
            _material = _video.GetComponent<Renderer>().material;
            _material.color = Color.black;

            // This branch runs whenever the metadata key exists, even when its value is false.
            if (_asset.GetMetaData<bool>("isChromaVideo", out var isChromaVideo))
            {
	            _video.GetComponent<MeshRenderer>().enabled = false;
	            // The first object in _showOnInit stays visible while the others are hidden; the
	            // mesh stays off until a prepare coroutine enables it for chroma video, and is on
	            // again at once for a normal one.
	            foreach (var c in _showOnInit.Skip(1))
	            {
		            c.SetActive(false);
	            }
	            
	            var hasChromaKey = _asset.GetMetaData<string>("chromaKey", out var key);

	            // Chroma mode needs the flag to be true and a colour string that parses. Otherwise
	            // the video falls back to Normal.
	            if (isChromaVideo && hasChromaKey && ColorUtility.TryParseHtmlString(key, out var chromaKey))
	            {
		            var hasSlope = _asset.GetMetaData<float>("slope", out var assetSlope);
		            var hasThreshold = _asset.GetMetaData<float>("threshold", out var assetThreshold);
		            
		            // Missing metadata falls back to the defaults, so an asset with only a key
		            // colour gets slope 0.63 and threshold 0.65.
		            var slope = hasSlope ? assetSlope : DefaultSlope;
		            var threshold = hasThreshold ? assetThreshold : DefaultThreshold;
		            
		            keyingColor = chromaKey;
		            this.slope = slope;
		            thresh = threshold;

		            _videoType = VideoType.Chroma;
	            }
	            else
	            {
		            _videoType = VideoType.Normal;
		            _video.GetComponent<MeshRenderer>().enabled = true;
	            }
            }
            else
            {
	            _videoType = VideoType.Normal;
            }
            
            // The key shader stays off until a wait coroutine sees the video prepared.
            shaderEnabled = false;
            
            if (!_loop)
            {
	            // For non-looping video, the end of playback greys the surface and shows the pause
	            // overlays, like Pause does.
	            _video.loopPointReached += (source) =>
	            {
		            _material.color = DisabledColor;
		            _showOnPause.ForEach(e => e.SetActive(true));
	            };
            }
            
            if (_autoPlay)
            {
	            StartCoroutine(AutoPlayCoroutine());
            }
            else
            {
                StartCoroutine(WaitForVideoPrepared());
            }

            // The download starts after the coroutines, and they wait for its callback to set
            // _ready.
            DownloadAndPrepareVideo();
        }

        public void OnDestroy()
        {
	        // _video is set in Start, so an object destroyed before Start has no material to
	        // release.
	        if (_video)
	        {
		        Destroy(_material);
	        }
        }

        public void OnEnable()
        {
	        // checks if it needs to be prepared again
	        if (_video && !_video.isPrepared && _ready)
	        {
		        _material.color = Color.black;
		        _showOnInit.ForEach(e => e.SetActive(true));
		        _video.Prepare();
		        
		        if (_autoPlay)
		        {
			        StartCoroutine(AutoPlayCoroutine());
		        }
		        else
		        {
			        StartCoroutine(WaitForVideoPrepared());
		        }
	        }
        }

        public void OnDisable()
        {
	        Stop();
        }

        private void DownloadAndPrepareVideo()
        {
	        ZenlatorAssetDownloader.Instance.DownloadAsset(_asset, _containerType, _containerOid, () =>
	        {
		        // _attempts counts completed downloads, not errors. The first error finds 1 and
		        // downloads again, and the second finds 2 and switches to streaming.
		        _attempts++;
		        // The local copy lives at AssetDir/Oid/video.mp4. OnErrorReceived deletes this
		        // same path before retrying.
		        var videoPath = Path.Combine(ZenlatorAssetLoader.Instance.AssetDir, _asset.Oid, "video.mp4");
		        _video.source = VideoSource.Url;
		        _video.url = videoPath;
		        _video.Prepare();
		        _ready = true;
	        });
        }

		private IEnumerator AutoPlayCoroutine()
		{
			// Both the download callback and the player's preparation must be complete before
			// playback.
			yield return new WaitUntil(() => _ready && _video.isPrepared);
			
			// The shader is on only for chroma video, and only then is the hidden mesh shown.
			shaderEnabled = _videoType == VideoType.Chroma;
			
			if (shaderEnabled) 
			{
				_video.GetComponent<MeshRenderer>().enabled = true;
			}
			
			Play();
		}
		
		private IEnumerator WaitForVideoPrepared()
        {
            yield return new WaitUntil(() => _ready && _video.isPrepared);
            _material.color = DisabledColor;
            shaderEnabled = _videoType == VideoType.Chroma;
            _showOnInit.ForEach(e => e.SetActive(false));
            _showOnPause.ForEach(e => e.SetActive(true));
            if (shaderEnabled) 
            {
	            _video.GetComponent<MeshRenderer>().enabled = true;
            }
            // Play followed by Pause leaves the player paused at its start, greyed, with the pause
            // overlays shown until Play is called.
            _video.Play();
            _video.Pause();
        }

        private void OnErrorReceived(VideoPlayer source, string message)
        {
	        Debug.Log("Error Playing video: " + message);
	        var videoPath = Path.Combine(ZenlatorAssetLoader.Instance.AssetDir, _asset.Oid, "video.mp4");
	        // The possibly corrupt local file is deleted before any retry, so a new download
	        // replaces it.
	        if (File.Exists(videoPath))
	        {
		        File.Delete(videoPath);
	        }
	        if (_attempts < MaxDownloadAttempts)
	        {
		        DownloadAndPrepareVideo();
	        }
	        // Streaming is tried once; its own error leaves the video unplayable.
	        else if (_video.url != _url)
	        {
		        _video.source = VideoSource.Url;
		        _video.url = _url;
		        _video.Prepare();
	        }
        }
        
        /// <summary>
        /// Plays only a prepared, ready, stopped video. With force, a video still loading is queued
        /// through AutoPlayCoroutine. Before Start, force sets _autoPlay so that Start chooses the
        /// autoplay path.
        /// </summary>
        public void Play(bool force = false)
        {
	        if (_video != null)
	        {
		        if (_video.isPrepared && _ready)
		        {
			        if (!_video.isPlaying)
			        {
				        _video.Play();
				        _hideOnPlay.ForEach(e => e.SetActive(false));
				        // A white tint shows the video at full brightness, replacing the grey or
				        // black placeholder.
				        _material.color = Color.white;
			        }
		        }
		        else if(!_autoPlay & force)
		        {
			        StartCoroutine(AutoPlayCoroutine());
		        }
	        }
	        else if (force) 
	        {
		        _autoPlay = true;
	        }
        }
        
        public void Pause()
        {
	        // It acts only while playing, so calls during loading or when already paused do
	        // nothing.
	        if (_video != null && _video.isPrepared && _ready && _video.isPlaying)
	        {
		        _video.Pause();
		        _showOnPause.ForEach(e => e.SetActive(true));
		        _material.color = DisabledColor;
	        }
        }
        
        public void Stop()
        {
	        // OnDisable calls this, so disabling a playing video shows the pause overlays and
	        // greys the surface.
	        if (_video != null && _video.isPrepared && _ready && _video.isPlaying)
	        {
		        _video.Stop();
		        _showOnPause.ForEach(e => e.SetActive(true));
		        _material.color = DisabledColor;
	        }
        }
        
        public void Toggle()
        {
	        // Toggle does nothing until the video is ready and prepared. It never uses the forced
	        // Play path.
	        if (_video != null && _video.isPrepared && _ready)
	        {
		        if (_video.isPlaying)
		        {
			        Pause();
		        }
		        else
		        {
			        Play();
		        }
	        }
        }

        private enum VideoType
        {
	        /// <summary>
	        /// Unknown holds only until Start picks Normal or Chroma.
	        /// </summary>
	        Unknown = 0,
	        Normal,
	        Chroma
        }
    }
}
