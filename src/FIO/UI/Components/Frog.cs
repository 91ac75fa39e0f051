/*
 * Shop entry for a frog whose button is wired at Start from state. Playable frogs start a game
 * with frogAssetName. Buyable frogs open a purchase with id, name, price and image. Limited frogs
 * get only a label.
 */
using UnityEngine;
using UnityEngine.UI;

using FIO.Commons.Components;

namespace FIO.UI.Components
{
  public class Frog : MonoBehaviour
  {
    public int frogId;
    public byte frogAssetName;

    public int coins;
    public string frogName;
    public Image frogImage;
    public Sprite frogBuyImage;

    public Button button;
    public Text buttonText;

    public FrogState state;

    void Start()
    {
      // Clearing first means only the listener chosen below is attached.
      this.button.onClick.RemoveAllListeners();

      switch (this.state)
      {
        case FrogState.playable:
          // The lambda reads the fields when clicked, so later field changes take effect.
          this.button.onClick.AddListener(() =>
          {
            UIManager.instance.Audio_Click();
            UIManager.instance.Lobby_PlayFrog(this.frogAssetName);
          });
          this.buttonText.text = "Play";
          break;
        case FrogState.buyable:
          this.button.onClick.AddListener(() =>
          {
            UIManager.instance.Audio_Click();
            UIManager.instance.Lobby_BuyFrog(this.frogId, this.frogName, this.coins, this.frogBuyImage);
          });
          this.buttonText.text = "Buy: " + this.coins;
          break;
        // No listener is added, so clicking does nothing.
        case FrogState.limited:
          this.buttonText.text = "LIMITED";
          break;
      }
    }
  }
}
