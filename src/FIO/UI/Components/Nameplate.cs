using UnityEngine;
using UnityEngine.UI;

using FIO.Server.Models;

namespace FIO.UI.Components
{
  /// <summary>
  /// Holds a nameplate's text.
  /// </summary>
  public class Nameplate : MonoBehaviour
  {
    public Text text;
  }
}
