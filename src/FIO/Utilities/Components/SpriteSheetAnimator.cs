/*
 * Keeps a fractional frame position that Update advances by deltaTime × framesPerSecond × speed,
 * then floors it to pick a sprite. A loop wraps with modulo; a single play stops on its last
 * frame. An index outside animations resolves to an empty animation, so the frame clamps to 0 and
 * nothing is drawn instead of throwing.
 */
using System;
using UnityEngine;

namespace FIO.Utilities.Components
{
	/**
		*  SpriteSheetAnimator steps the sprites of a SpriteRenderer through one of its animations,
		*  once (Play) or over and over (Loop), at framesPerSecond times the given speed.
	**/
	public class SpriteSheetAnimator : MonoBehaviour
	{

		[Serializable]
		public class Animation
		{
			public string name;
			public Sprite[] sprites;
		}

		public SpriteRenderer spriteRenderer;
		public Animation[] animations;
		public float framesPerSecond = 30f;
		public bool cullOffScreen = false;

		/// <summary>
		/// -1 means no animation has been chosen, so Resume does not restart.
		/// </summary>
		private int animationIndex = -1;
		private float frame;
		private float speed = 1f;
		private bool looping;
		private bool animating;

		public void Play(int index, float speed)
		{
			Begin(index, speed, false);
		}

		public void Loop(int index, float speed = 1f)
		{
			Begin(index, speed, true);
		}

		private void Begin(int index, float speed, bool loop)
		{
			animationIndex = index;
			this.speed = speed;
			looping = loop;
			animating = true;
			SetFrame(0);
		}

		public void Stop()
		{
			animating = false;
		}

		public void Resume()
		{
			animating = animationIndex >= 0;
		}

		public void SetSpeed(float speed)
		{
			this.speed = speed;
		}

		/// <summary>
		/// Changes the animation without resetting the frame or the playing state; the next Update
		/// or SetFrame shows it.
		/// </summary>
		public void SetAnimation(int index)
		{
			animationIndex = index;
		}

		public void SetFrame(int frame)
		{
			Sprite[] sprites = GetAnimation(animationIndex).sprites;
			// SetFrame(9) on a six-sprite animation lands on frame 5.
			this.frame = Mathf.Clamp(frame, 0, Mathf.Max(sprites.Length - 1, 0));
			Show();
		}

		public Animation GetAnimation(int index)
		{
			return index >= 0 && index < animations.Length ? animations[index] : new Animation { sprites = new Sprite[0] };
		}

		public int GetCurrentAnimationIndex()
		{
			return animationIndex;
		}

		public int GetCurrentFrame()
		{
			return Mathf.FloorToInt(frame);
		}

		public bool IsAnimating()
		{
			return animating;
		}

		private void Update()
		{
			// With cullOffScreen set, an unseen renderer freezes the frame rather than letting it
			// run on.
			if (!animating || (cullOffScreen && spriteRenderer != null && !spriteRenderer.isVisible)) return;

			int count = GetAnimation(animationIndex).sprites.Length;
			// At 30 frames per second, speed 1 and a 60 Hz refresh, frame grows by 0.5 per Update;
			// with six sprites looping, 6.25 wraps to 0.25.
			frame += Time.deltaTime * framesPerSecond * speed;
			if (frame >= count)
			{
				if (looping && count > 0)
				{
					frame %= count;
				}
				else
				{
					// A single play ends on its last frame.
					frame = Mathf.Max(count - 1, 0);
					animating = false;
				}
			}
			Show();
		}

		private void Show()
		{
			Sprite[] sprites = GetAnimation(animationIndex).sprites;
			if (spriteRenderer != null && sprites.Length > 0)
			{
				spriteRenderer.sprite = sprites[GetCurrentFrame()];
			}
		}

	}
}
