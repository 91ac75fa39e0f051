/*
 * Holds the single Text shown on a nameplate.
 */
using UnityEngine;
using UnityEngine.UI;


namespace FIO.UI.Components
{
  public class Nameplate : MonoBehaviour
  {
    public Text text;
  }
}
