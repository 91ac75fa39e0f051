using System;
using UnityEngine;
using LitJson;
using FIO.Commons.Components;
using FIO.Helpers;

namespace FIO.Frogs
{

	/**
		*  Variables stores both the actual frog variable data which
		*  are used for calculations and also the minimum and maximum
		*  values which are of type MinMax.
	**/
	[Serializable]
	public class Variables
	{

		public Game game;

		public float size;
		public float sizeNormalized;
		public float cameraSize;
		public float movementSpeed;
		public float rotationSpeed;
		public float tongueSpeed;
		public float rotationAnimationSpeed;
		public MinMax tongueDistance = new MinMax();
		public MinMax jumpDistance = new MinMax();

		/// <summary>
		/// -1 makes sure the first Update always computes, because a real size never equals it.
		/// </summary>
		private float oldSize = -1f;

		/**
			*  Constructor initialises variable objects
		**/
		public Variables()
		{
			game = Game.instance;
		}

		/**
			*  Update all variables based on the frog's size value
			*  	size 	 : float 	 : the size of the player (from 0 - 250)
		**/
		public void Update(float size, bool ai = false)
		{
			// only update variables if the size has changed from the last calculation
			if (size != oldSize)
			{
				// Nothing is recalculated while the size stays the same. Calls with a different ai
				// flag alone are therefore ignored.
				this.size = oldSize = size;

				sizeNormalized = game.frogSize.GetValueNormalized(this.size);

				cameraSize = game.frogCameraSize.GetValue(sizeNormalized);

				// Speeds use the inverted normalised size, so larger frogs move, turn and lick
				// more slowly.
				movementSpeed = game.frogMovementSpeed.GetValue(1f - sizeNormalized);
				rotationSpeed = game.frogRotationSpeed.GetValue(1f - sizeNormalized);
				tongueSpeed = game.frogTongueSpeed.GetValue(1f - sizeNormalized);

				tongueDistance.min = game.frogTongueDistanceMinimum.GetValue(sizeNormalized);
				tongueDistance.max = game.frogTongueDistanceMaximum.GetValue(sizeNormalized);

				jumpDistance.min = game.frogJumpDistanceMinimum.GetValue(sizeNormalized);

				if (ai)
				{
					// AI frogs jump at most 60 percent of the player's maximum distance.
					jumpDistance.max = game.frogJumpDistanceMaximum.GetValue(sizeNormalized) * 0.6f;
				}
				else
				{
					jumpDistance.max = game.frogJumpDistanceMaximum.GetValue(sizeNormalized);
				}

				rotationAnimationSpeed = game.frogRotationAnimationSpeed.GetValue(1f - sizeNormalized);
			}
		}

	}

}
