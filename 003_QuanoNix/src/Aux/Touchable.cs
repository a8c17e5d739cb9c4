/*
 * Forwards each Touch call to a UnityEvent set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuanoNix.Aux
{
  public class Touchable : MonoBehaviour
  {
      [SerializeField] private UnityEvent _onClick;
    
      public void Touch()
      {
        _onClick.Invoke();
      }
  }
}
