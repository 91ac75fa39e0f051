/*
 * Moves a text up or down at speed units per second. It fades the text and outline alpha linearly
 * from the starting alpha to zero over lifeTime real seconds, then destroys its GameObject.
 */
using UnityEngine;

using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class FloatingMessage : MonoBehaviour
  {
    public Text text;
    public Outline outline;
    public float speed;
    public float lifeTime;
    public FloatingMessageQueueDirection direction;

    private float startTime;
    private float startAlpha;

    void Start()
    {
      startTime = Time.realtimeSinceStartup;
      startAlpha = text.color.a;
    }

    void Update()
    {
      transform.position += (
        direction == FloatingMessageQueueDirection.up ?
        (new Vector3(0, 1, 0) * Time.deltaTime * speed) :
        (new Vector3(0, -1, 0) * Time.deltaTime * speed)
      );

      // Uses real time, so the fade ignores timeScale while movement uses scaled deltaTime. With
      // lifeTime 2, after 1 s a is half of startAlpha.
      float a = 1f - (Time.realtimeSinceStartup - startTime) / lifeTime;
      a *= startAlpha;

      if (a > 0)
      {
        text.color = new Color(
          text.color.r, text.color.g, text.color.b,
          a
        );

        outline.effectColor = new Color(
          outline.effectColor.r, outline.effectColor.g, outline.effectColor.b,
          a
        );
      }
      else
      {
        Destroy(gameObject);
      }
    }
  }
}
