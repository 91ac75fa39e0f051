/*
 * Holds the three text fields of one live ranking row.
 */
using UnityEngine;
using UnityEngine.UI;
using FIO.Commons.Components;

namespace FIO.UI.Components
{
  public class LiveRankingDataEntry : MonoBehaviour
  {
    public Text pos;
    public Text playername;
    public Text score;
  }
}
