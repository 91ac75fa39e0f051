/*
 * Holds a frog prefab's sprite renderer and sprite-sheet animator, and reports whether that
 * renderer is currently visible to any camera.
 */
using UnityEngine;
using FIO.Utilities.Components;

namespace FIO.Frogs.Components
{

	/**
		*  FrogAnimator is attached to frog prefabs.
	**/
	public class FrogAnimator : MonoBehaviour
	{

		public SpriteRenderer spriteRenderer;
		public SpriteSheetAnimator spriteSheetAnimator;
		public Color deathColor = Color.white;

		public bool IsVisible()
		{
			return spriteRenderer.isVisible;
		}

	}

}
