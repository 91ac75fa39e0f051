/*
 * Counts down lifeTime, then fades the group's alpha at 2 per second and destroys the object at 0.
 */
using FIO.Commons.Components;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class Message : MonoBehaviour
  {
    public Text text;
    public CanvasGroup group;

    public float lifeTime = 5;
    private float fadeSpeed = 2;
    private float alpha = 1;

    void Update()
    {
      this.lifeTime -= Time.deltaTime;
      if (this.lifeTime < 0)
      {
        this.alpha -= Time.deltaTime * this.fadeSpeed;
        this.group.alpha = this.alpha;

        if (this.alpha <= 0)
        {
          GameObject.Destroy(this.gameObject);
        }
      }
    }

    public void Hide()
    {
      UIManager.instance.Audio_Click();
      // The next Update makes lifeTime negative, so the fade starts one frame later.
      this.lifeTime = 0;
    }
  }
}
