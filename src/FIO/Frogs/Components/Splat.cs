/*
 * Plays a one-off death effect: on start it plays the audio at a random pitch between 0.85 and
 * 1.15 and sprite-sheet animation 0. After lifeTime seconds it fades the sprite's alpha at
 * fadeSpeed per second, then destroys the object.
 */
using UnityEngine;
using FIO.Commons.Components;
using FIO.Utilities.Components;

namespace FIO.Frogs.Components
{

	/**
		*  Splat is a simple death animation consisting of an animation
		*  and an audio clip playing.
	**/
	public class Splat : MonoBehaviour
	{

		public AudioSource audioSource;
		public SpriteRenderer sr;
		public SpriteSheetAnimator ssa;

		public float playSpeed = 1f;
		public float lifeTime = 1f;
		public float fadeSpeed = 1f;

		private float alpha;

		private void Start()
		{
			audioSource.pitch = Random.Range(0.85f, 1.15f);
			audioSource.Play();
			ssa.Play(0, playSpeed);
			// The fade starts from the renderer's own alpha, so a semi-transparent prefab fades
			// from that level rather than from fully opaque.
			alpha = sr.color.a;
		}

		private void Update()
		{
			lifeTime -= Time.deltaTime;
			if (lifeTime <= 0f)
			{
				alpha -= Time.deltaTime * fadeSpeed;
				sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha);
				if (alpha <= 0f)
				{
					Destroy(gameObject);
				}
			}
		}

	}

}
