/*
 * Empty component: it has no members and adds no behaviour.
 */
using FIO.Camera.Components;
using FIO.Commons.Components;
using FIO.UI.Components;
using UnityEngine;

namespace FIO.UI.Components
{
  public class MessageRoller : MonoBehaviour
  {
  }
}
