/*
 * Drives one breadcrumb label: sets its text, shows or hides it, and switches between a clickable
 * state with an underline and an inert state with none.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FIO.UI.Components
{
    public class PlayersBreadcrumb : MonoBehaviour
    {
        public Text text;
        public Button button;
        public Text underline;

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public void Enable(UnityAction onClick)
        {
            underline.gameObject.SetActive(true);

            // Clears earlier handlers first, so calling Enable again replaces the click action
            // instead of adding a second one.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
        }

        public void Disable()
        {
            underline.gameObject.SetActive(false);

            // Leaves the button with no listeners, so clicks do nothing until Enable is called
            // again.
            button.onClick.RemoveAllListeners();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
