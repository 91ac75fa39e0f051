/*
 * Game list row; its More button plays a click and opens the detail view for gameId.
 */
using FIO.Commons.Components;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class GameListEntry : MonoBehaviour
  {
    public string playername;
    public int gameId;
    public int score;

    public Text text;
    public Button more;

    private void Start()
    {
      this.more.onClick.AddListener(() =>
      {
        UIManager.instance.Audio_Click();
        UIManager.instance.GameDetail_Open(this.gameId);
      });
    }
  }
}
