/*
 * Moves a CanvasGroup's alpha toward a target at fadeSpeed per second, never above maxAlpha.
 * FadeIn and FadeOut set the target and store one optional callback, run once the target is
 * reached. SetAlpha jumps straight to a clamped value and drops any pending callback. Each frame
 * the group blocks raycasts only while alpha is above 0, and is interactable only at maxAlpha.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components
{
  public class Fader : MonoBehaviour
  {
    public CanvasGroup canvasGroup;
    public float fadeSpeed = 2f;
    public float maxAlpha = 1f;

    private float targetAlpha;

    private Action onComplete;

    void Start()
    {
      // Starting from the current alpha keeps Update from fading anything until FadeIn, FadeOut or
      // SetAlpha is called.
      this.targetAlpha = this.canvasGroup.alpha;
      if (this.targetAlpha > this.maxAlpha) this.targetAlpha = this.maxAlpha;
    }

    public void FadeIn(Action onComplete = null)
    {
      this.targetAlpha = this.maxAlpha;
      this.onComplete = onComplete;
    }

    public void FadeOut(Action onComplete = null)
    {
      this.targetAlpha = 0;
      this.onComplete = onComplete;
    }

    public void SetAlpha(float alpha)
    {
      alpha = Mathf.Clamp(alpha, 0, this.maxAlpha);
      this.canvasGroup.alpha = this.targetAlpha = alpha;
      this.onComplete = null;
    }

    public float GetAlpha()
    {
      return this.canvasGroup.alpha;
    }

    void Update()
    {
      if (this.canvasGroup.alpha != this.targetAlpha)
      {
        // With fadeSpeed 2, a fade from 0 to 1 takes 0.5 s.
        this.canvasGroup.alpha = Mathf.MoveTowards(this.canvasGroup.alpha, this.targetAlpha, Time.deltaTime * this.fadeSpeed);
      }
      else if (this.onComplete != null)
      {
        // The callback fires on the frame after the target is reached, and is cleared so it runs
        // once.
        this.onComplete();
        this.onComplete = null;
      }

      if (this.canvasGroup.alpha <= 0)
        this.canvasGroup.blocksRaycasts = false;
      else
        this.canvasGroup.blocksRaycasts = true;

      if (this.canvasGroup.alpha < this.maxAlpha)
        this.canvasGroup.interactable = false;
      else
        this.canvasGroup.interactable = true;
    }
  }
}
