/*
 * Search result row: a click plays the click sound and passes playerId to UIManager's friend
 * search purchase step.
 */
using FIO.Commons.Components;
using FIO.Commons.Models;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class FriendSearchEntry : MonoBehaviour
  {
    public int playerId;

    public Text text;

    public void HandleClick()
    {
      UIManager.instance.Audio_Click();
      UIManager.instance.PurchaseFriendSearch_Continue(playerId);
    }
  }
}
