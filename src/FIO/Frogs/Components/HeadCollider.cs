using UnityEngine;
using FIO.Server.Components;
using FIO.Frogs.Enums;

namespace FIO.Frogs.Components
{

	/**
		*  HeadCollider is attached to each frog head.
	**/
	public class HeadCollider : MonoBehaviour
	{

		public ServerFrog frog;

		private void OnTriggerEnter2D(Collider2D other)
		{
			// head collided with wall
			if (frog.jumpState == JumpState.jumping && other.gameObject.tag == "wall")
			{
				frog.Kill(false);
			}

			// head collided with body
			else if (other.gameObject.tag == "frog")
			{
				/*
					the head is set up in such a way that it is on top of the body,
					meaning both player ends can collide with each other when the
					player moves towards each other.

					in this case:
						 head/trigger on _this_ frog hits body/collider of _other_ frog
					or
						 head/trigger on _other_ frog hits body/collider of _this_ frog

					we check the frog head/trigger we are colliding with - this means
					it is possible for another frog to collide with this frog after the
					collision has been processed.
				*/
				ServerFrog otherFrog = other.GetComponent<BodyCollider>().frog;
				// Positive when this frog is larger. The smaller branch fires when that difference
				// is below the threshold, not only when it is negative.
				float sizeDifference = frog.variables.size - otherFrog.variables.size;

				// this frog collides with a smaller frog
				if (frog.jumpState == JumpState.jumping && sizeDifference < frog.game.frogSizeSmallerThreshold)
				{
					// other frog can get revenge from this frog killing them - add to their multiplier
					if (SubServer.instance.CanGetRevenge(otherFrog.frogData.playerId, frog.frogData.playerId))
					{
						// The reward scales with the victim's size, so killing a larger frog
						// grants a larger multiplier.
						otherFrog.AddMultiplier(frog.variables.size * frog.game.frogRevengeSizeToMultiplierAdd);
						// The revenge is consumed once it is claimed, so the same pair cannot
						// score a revenge bonus twice in a row.
						SubServer.instance.RemoveRevenge(otherFrog.frogData.playerId, frog.frogData.playerId, true);
						otherFrog.AddRevengeKill();
					}
					// regular add to multiplier
					else
					{
						otherFrog.AddMultiplier(frog.variables.size * frog.game.frogKillSizeToMultiplierAdd);
					}

					// add revenge for this frog from other frog killing them
					if (!SubServer.instance.CanGetRevenge(frog.frogData.playerId, otherFrog.frogData.playerId))
					{
						// Records that the victim may now take revenge on its killer. An existing
						// entry is refreshed instead of duplicated.
						SubServer.instance.AddRevenge(frog.frogData.playerId, otherFrog.frogData.playerId);
					}
					// otherwise update the first time for the current revenge
					else
					{
						SubServer.instance.UpdateRevenge(frog.frogData.playerId, otherFrog.frogData.playerId);
					}

					// other frog adds kill to count
					otherFrog.AddFrogKill();

					// this frog is killed by other frog
					frog.Kill(false, otherFrog.frogData.playerId);
				}

				// bounce!
				else if (frog.jumpState == JumpState.jumping && otherFrog.IsJumpCollidable())
				{
					bool otherTargetted = false;
					bool thisTargetted = false;

					// The angle test is done on the XY plane only. z is dropped before normalising
					// so depth cannot skew the direction.
					Vector3 toOther = otherFrog.transform.position - transform.position;
					toOther.z = 0f;
					toOther.Normalize();
					// The sprite faces local +Y, so 90 degrees is subtracted from the atan2 angle
					// to compare it with the z rotation.
					float angle = Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, Mathf.Atan2(toOther.y, toOther.x) * Mathf.Rad2Deg - 90f));
					if (angle <= frog.game.frogHeadCollisionMinAngle)
					{
						// This frog's head points at the other frog within the allowed cone, so
						// this frog is the one attacking.
						otherTargetted = true;
					}

					toOther = frog.transform.position - otherFrog.transform.position;
					toOther.z = 0f;
					toOther.Normalize();
					// This uses the collider's own transform rotation, taken from the other frog's
					// body.
					angle = Mathf.Abs(Mathf.DeltaAngle(other.transform.eulerAngles.z, Mathf.Atan2(toOther.y, toOther.x) * Mathf.Rad2Deg - 90f));
					if (angle <= frog.game.frogHeadCollisionMinAngle)
					{
						thisTargetted = true;
					}

					// When both frogs target each other, both die and neither gets a kill,
					// multiplier or revenge entry.

					// other is directly targeting this - this frog is killed and other frog adds multiplier
					if (otherTargetted)
					{
						// Rewards are given only when the attack is one sided.
						if (!thisTargetted)
						{
							// other frog can get revenge from this frog killing them - add to their multiplier
							if (SubServer.instance.CanGetRevenge(otherFrog.frogData.playerId, frog.frogData.playerId))
							{
								otherFrog.AddMultiplier(frog.variables.size * frog.game.frogRevengeSizeToMultiplierAdd);
								SubServer.instance.RemoveRevenge(otherFrog.frogData.playerId, frog.frogData.playerId, true);
								otherFrog.AddRevengeKill();
							}
							// regular add to multiplier
							else
							{
								otherFrog.AddMultiplier(frog.variables.size * frog.game.frogKillSizeToMultiplierAdd);
							}

							// add revenge for this frog from other frog killing them
							if (!SubServer.instance.CanGetRevenge(frog.frogData.playerId, otherFrog.frogData.playerId))
							{
								SubServer.instance.AddRevenge(frog.frogData.playerId, otherFrog.frogData.playerId);
							}
							// otherwise update the first time for the current revenge
							else
							{
								SubServer.instance.UpdateRevenge(frog.frogData.playerId, otherFrog.frogData.playerId);
							}

							// other frog adds kill to count
							otherFrog.AddFrogKill();
						}

						// this frog is killed by other frog
						frog.Kill(false, otherFrog.frogData.playerId);
					}

					// this is directly targeting other - other frog is killed and this frog adds multiplier
					if (thisTargetted)
					{
						if (!otherTargetted)
						{
							// this frog can get revenge from other frog killing them - add to their multiplier
							if (SubServer.instance.CanGetRevenge(frog.frogData.playerId, otherFrog.frogData.playerId))
							{
								frog.AddMultiplier(otherFrog.variables.size * frog.game.frogRevengeSizeToMultiplierAdd);
								SubServer.instance.RemoveRevenge(frog.frogData.playerId, otherFrog.frogData.playerId, true);
								frog.AddRevengeKill();
							}
							// regular add to multiplier
							else
							{
								frog.AddMultiplier(otherFrog.variables.size * frog.game.frogKillSizeToMultiplierAdd);
							}

							// add revenge for other frog from this frog killing them
							if (!SubServer.instance.CanGetRevenge(otherFrog.frogData.playerId, frog.frogData.playerId))
							{
								SubServer.instance.AddRevenge(otherFrog.frogData.playerId, frog.frogData.playerId);
							}
							// otherwise update the first time for the current revenge
							else
							{
								SubServer.instance.UpdateRevenge(otherFrog.frogData.playerId, frog.frogData.playerId);
							}

							// this frog adds kill to count
							frog.AddFrogKill();
						}

						// other frog is killed by this frog
						otherFrog.Kill(false, frog.frogData.playerId);
					}
				}
			}
		}

	}

}
