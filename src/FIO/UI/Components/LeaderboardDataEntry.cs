/*
 * Leaderboard row that opens the player's profile on click. Each physics step it recolours all
 * three texts: the owner colour for the local player, the friend colour for listed friends, white
 * otherwise.
 */
using FIO.Commons.Components;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class LeaderboardDataEntry : MonoBehaviour
  {
    public int playerId;
    public Button entryButton;
    public Text position;
    public Text playerName;
    public Text score;

    void Start()
    {
      this.entryButton.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
      UIManager.instance.Audio_Click();
      UIManager.instance.PlayerProfile_Open(this.playerId);
    }

    void FixedUpdate()
    {
      // The own-player check comes first, so it wins if the id is also in the friend list.
      if (Game.instance.player.id == this.playerId)
        this.score.color = this.position.color = this.playerName.color = Game.instance.contextColorOwner;
      else if (Game.instance.friendPlayerids.Contains(this.playerId))
        this.score.color = this.position.color = this.playerName.color = Game.instance.contextColorFriend;
      else
        this.score.color = this.position.color = this.playerName.color = Color.white;
    }
  }
}
