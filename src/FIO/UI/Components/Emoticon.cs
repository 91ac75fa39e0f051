/*
 * Shows an emoticon that tracks a followed transform each frame, then fades its canvas group out
 * and destroys itself once its lifetime runs out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
    public class Emoticon : MonoBehaviour
    {
        public Transform follow;
        public CanvasGroup canvasGroup;
        public Image emoticon;
        public Text text;
        public float lifeTime = 5;

        private void LateUpdate()
        {
            // Places the icon above the target, raised by the target's x scale plus 12; for
            // example, y 10 and scale 3 give y 25. Z is forced to 0.
            transform.position = new Vector3(follow.position.x, follow.position.y + (follow.localScale.x + 12), 0);

            lifeTime -= Time.deltaTime;

            if (lifeTime <= 0)
            {
                if (canvasGroup.alpha > 0)
                {
                    // Alpha drops by 2 per second, so a full fade from 1 takes about half a
                    // second; destruction happens on the first frame alpha is at or below 0.
                    canvasGroup.alpha -= Time.deltaTime * 2f;
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
