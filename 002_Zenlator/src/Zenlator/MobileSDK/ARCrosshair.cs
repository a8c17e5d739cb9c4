/*
 * Shows an AR crosshair at a detected plane's pose and turns that pose into a spawn point. Move
 * shows it at the plane or deactivates it on null, and CreateSpawnPoint returns null while it is
 * inactive.
 */
using UnityEngine;

namespace Zenlator.MobileSDK
{
	public class ARCrosshair : MonoBehaviour, ICrosshair
	{
        [SerializeField]
        private MeshRenderer _renderer;

        /// <summary>
        /// Toggles only the renderer, so a crosshair hidden this way stays active and
        /// CreateSpawnPoint still returns a point.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _renderer.enabled;
            }
            set
            {
                _renderer.enabled = value;
            }
        }

        public Transform Transform { get { return gameObject.transform; }}

        private void Awake()
        {
            // Starts inactive until Move receives a plane.
            gameObject.SetActive(false);
        }

        public SpawnPoint CreateSpawnPoint()
        {
            if (this.gameObject.activeSelf)
            {
                Transform t = this.gameObject.transform;
                return ZenlatorSpawnPointManager.Instance.CreateSpawnPoint(t.localPosition, t.localRotation, t.localScale);
            }
            return null;                
        }

        public void Move(PlaneInfo placement)
        {
            if(placement != null)
            {
                this.gameObject.transform.position = placement.Position;
                this.gameObject.transform.rotation = placement.Rotation;
                this.gameObject.SetActive(true);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

    }
}
