// Stands in for the spatial anchors SDK's Unity layer: the component that owns a cloud session and raises its events.
using System.Threading.Tasks;
using UnityEngine;

namespace Microsoft.Azure.SpatialAnchors.Unity
{
    /// <summary>Owns one cloud session and raises that session's events as its own.</summary>
    public class SpatialAnchorManager : MonoBehaviour
    {
        /// <summary>Null until CreateSessionAsync.</summary>
        public CloudSpatialAnchorSession Session { get; private set; }

        public bool IsSessionStarted { get; private set; }

        public event SessionUpdatedDelegate SessionUpdated;

        public event AnchorLocatedDelegate AnchorLocated;

        public event LocateAnchorsCompletedDelegate LocateAnchorsCompleted;

        public event OnLogDebugDelegate LogDebug;

        public event SessionErrorDelegate Error;

        private void Awake()
        {
            UnityDispatcher.CaptureAppThread();
        }

        public Task CreateSessionAsync()
        {
            Session = new CloudSpatialAnchorSession();
            Session.SessionUpdated += (sender, args) => SessionUpdated?.Invoke(sender, args);
            Session.AnchorLocated += (sender, args) => AnchorLocated?.Invoke(sender, args);
            Session.LocateAnchorsCompleted += (sender, args) => LocateAnchorsCompleted?.Invoke(sender, args);
            Session.OnLogDebug += (sender, args) => LogDebug?.Invoke(sender, args);
            Session.Error += (sender, args) => Error?.Invoke(sender, args);
            return Task.CompletedTask;
        }

        /// <summary>Starts the session, creating it first if there is none.</summary>
        public async Task StartSessionAsync()
        {
            if (Session == null)
            {
                await CreateSessionAsync();
            }
            Session.Start();
            IsSessionStarted = true;
        }

        private void OnDestroy()
        {
            if (IsSessionStarted)
            {
                Session.Stop();
                IsSessionStarted = false;
            }
        }
    }
}
