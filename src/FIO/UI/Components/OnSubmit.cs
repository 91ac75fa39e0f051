/*
 * Invokes onSubmit when Return or keypad Enter is released while this GameObject is the
 * EventSystem's current selection.
 */
using UnityEngine;
using UnityEngine.Events;

namespace FIO.UI.Components
{
  public class OnSubmit : MonoBehaviour
  {
    public UnityEvent onSubmit;

    private UnityEngine.EventSystems.EventSystem eventSystem;

    private void Start()
    {
      // Cached once, so an EventSystem swapped in later is not seen.
      this.eventSystem = UnityEngine.EventSystems.EventSystem.current;
    }

    private void Update()
    {
      if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
      {
        if (this.eventSystem.currentSelectedGameObject == this.gameObject)
        {
          if (this.onSubmit != null) this.onSubmit.Invoke();
        }
      }
    }
  }
}
