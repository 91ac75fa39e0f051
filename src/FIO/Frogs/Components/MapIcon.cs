using UnityEngine;
using FIO.Camera.Components;

namespace FIO.Frogs.Components
{

	/**
		*  MapIcon is a mapping from a frog to an actual map icon on the map camera.
	**/
	public class MapIcon : MonoBehaviour
	{

		/// <summary>
		/// The icon drawn on the map camera for this frog.
		/// </summary>
		public SpriteRenderer mapIcon;
		public SpriteRenderer outerIcon;

	}

}
