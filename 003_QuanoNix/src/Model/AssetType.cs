/*
 * Implicit values 0 to 2, then Audio is 7 and Video 8.
 */
using QuanoNix.Service;
using UnityEngine;

namespace QuanoNix.Model
{
  public enum AssetType
  {
    Image,
    Object3D,
    Cubemap,
    Audio = 7,
    Video = 8
  }
}
