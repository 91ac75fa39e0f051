/*
 * Counts down a live-feed emoticon entry, fades it out once time expires, then unregisters it from
 * the UI manager's loaded list and destroys it.
 */
using FIO.Commons.Components;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
    public class EmoticonLiveEntry : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public Text playername;
        public Image emoticon;
        public Text text;
        public float lifeTime = 5;

        private void Update()
        {
            lifeTime -= Time.deltaTime;

            if (lifeTime <= 0)
            {
                if (canvasGroup.alpha > 0)
                {
                    // Fades at 2 alpha per second, so it goes from fully visible to hidden in
                    // roughly half a second.
                    canvasGroup.alpha -= Time.deltaTime * 2f;
                }
                else
                {
                    // Removes the entry from the shared list before destroying it, so the list
                    // keeps no reference to a destroyed object.
                    UIManager.instance.loadedEmoticons.Remove(gameObject);

                    Destroy(gameObject);
                }
            }
        }
    }
}
