/*
 * Shows one texture on a plane and two shadow renderers, sharing textures across instances through
 * a static usage count. Setting Image releases the previous texture and counts the new one, and
 * OnDestroy releases the image and then destroys the instance's materials.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuanoNix.Aux {
  public class ZenlatorDefault2DElement : MonoBehaviour {

    /// <summary>
    /// Maps each texture to the number of instances showing it, across all instances, so a texture
    /// is destroyed only when its count reaches zero.
    /// </summary>
    private static readonly Dictionary<Texture2D, int> _refCount = new Dictionary<Texture2D, int>();

    [SerializeField]
    private Renderer _planeRenderer;

    [SerializeField]
    private Renderer _frontShadowRenderer;

    [SerializeField]
    private Renderer _backShadowRenderer;

    private void Awake() {
      Texture2D storedTexture = _planeRenderer.material.mainTexture as Texture2D;
      // Only textures already in the count get an extra use here, and an untracked texture is
      // never released.
      if (storedTexture != null && _refCount.ContainsKey(storedTexture)) {
        _refCount[storedTexture] = _refCount[storedTexture] + 1;
      }
    }

    public Texture2D Image {
      set {
        // Release texture if exists; the texture already shown stays as it is
        Texture2D storedTexture = _planeRenderer.material.mainTexture as Texture2D;
        // Reassigning the same texture returns early, so its count is left unchanged.
        if (storedTexture == value) return;
        if (storedTexture != null && _refCount.ContainsKey(storedTexture)) {
            int usage = _refCount[storedTexture] - 1;
            _refCount[storedTexture] = usage;

            // Example: two instances showing one texture give a count of 2. The first release
            // leaves 1, and the second removes and destroys it.
            if (usage <= 0) {
              _refCount.Remove(storedTexture);
              Destroy(storedTexture);
            } else {
              _refCount[storedTexture] = usage;
            }
        }

        // Set new texture
        if (value != null) {
          if (_refCount.ContainsKey(value)) {
            _refCount[value] = _refCount[value] + 1;
          } else {
            _refCount[value] = 1;
          }

          _planeRenderer.material.mainTexture = value;
          _frontShadowRenderer.material.mainTexture = value;
          _backShadowRenderer.material.mainTexture = value;
        }
      }
    }

    public void OnDestroy() {
      // Setting null releases this instance's use of its texture before its materials are
      // destroyed.
      this.Image = null;

      // Destroy materials
      Destroy(_planeRenderer.material);
      Destroy(_frontShadowRenderer.material);
      Destroy(_backShadowRenderer.material);
    }
  }
}
