/*
 * Collects messages in a first-in-first-out list and releases at most one every messageInverval
 * real seconds. Each release instantiates the FloatingMessage prefab under this transform. The new
 * message gets the queue's speed, lifetime, direction and font, plus its own text and colour. An
 * outline is added only when requested. Messages added before Start are simply held until Update
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class FloatingMessageQueue : MonoBehaviour
  {
    /// <summary>
    /// Loaded in Start from the Resources path UI/FloatingMessage.
    /// </summary>
    private GameObject floatingMessagePrefab;
    public FloatingMessageQueueDirection direction;

    public Font font;
    public int fontSize;

    private List<QueuedMessage> messages = new List<QueuedMessage>();
    public float speed = 10;
    public float lifeTime = 2;
    public float messageInverval = .2f;
    private float nextMessage;

    public void AddMessage(string message, Color fontColor)
    {
      // Without an outline, the colour and distance passed here are stored but never applied.
      this.AddMessage(message, fontColor, false, new Color(), new Vector2());
    }

    public void AddMessage(string message, Color fontColor, Color outlineColor, Vector2 outlineDistance)
    {
      this.AddMessage(message, fontColor, true, outlineColor, outlineDistance);
    }

    private void AddMessage(string message, Color fontColor, bool outline, Color outlineColor, Vector2 outlineDistance)
    {
      this.messages.Add(new QueuedMessage(message, fontColor, outline, outlineColor, outlineDistance));
    }

    void Start()
    {
      this.floatingMessagePrefab = (GameObject)Resources.Load("UI/FloatingMessage");
    }

    void Update()
    {
      // nextMessage starts at 0, so the first queued message appears at once.
      if (this.messages.Count > 0 && Time.realtimeSinceStartup > this.nextMessage)
      {
        // With the default 0.2 s interval, five queued messages are all shown after 0.8 s.
        this.nextMessage = Time.realtimeSinceStartup + this.messageInverval;

        QueuedMessage msg = this.messages[0];
        this.messages.RemoveAt(0);

        GameObject go = Instantiate(this.floatingMessagePrefab);
        // Resetting local scale and position after parenting makes every message start at the
        // queue's origin.
        go.transform.SetParent(this.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        FloatingMessage floatingMessage = go.GetComponent<FloatingMessage>();
        floatingMessage.speed = this.speed;
        floatingMessage.lifeTime = this.lifeTime;
        floatingMessage.direction = this.direction;
        floatingMessage.text.text = msg.message;
        floatingMessage.text.color = msg.fontColor;
        floatingMessage.text.font = this.font;
        floatingMessage.text.fontSize = this.fontSize;
        // Set explicitly in both cases so the prefab's own outline state never decides it.
        floatingMessage.outline.enabled = msg.outline;

        if (msg.outline)
        {
          floatingMessage.outline.effectColor = msg.outlineColor;
          floatingMessage.outline.effectDistance = msg.outlineDistance;
        }
      }
    }
  }

  /// <summary>
  /// Plain data for one pending message, held by the queue until its turn.
  /// </summary>
  public class QueuedMessage
  {
    public string message;
    public Color fontColor;
    public bool outline;
    public Color outlineColor;
    public Vector2 outlineDistance;

    public QueuedMessage(string message, Color color, bool outline, Color outlineColor, Vector2 outlineDistance)
    {
      this.message = message;
      this.fontColor = color;
      this.outline = outline;
      this.outlineColor = outlineColor;
      this.outlineDistance = outlineDistance;
    }
  }
}
