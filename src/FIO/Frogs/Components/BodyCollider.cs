/*
 * Resolves contacts for a server frog's body trigger. A jumping frog that touches a wall-tagged
 * collider is killed. A landing frog kills another frog's body if that frog is not jump-collidable
 * and is smaller by at least game.frogSizeSmallerThreshold. That kill awards a multiplier bonus
 * and updates the revenge records through SubServer.
 */
using UnityEngine;
using FIO.Frogs.Enums;

namespace FIO.Frogs.Components
{
	public class BodyCollider : MonoBehaviour
	{
		public FIO.Server.Components.ServerFrog frog;

		void OnTriggerStay2D(Collider2D other)
		{
            // This runs every physics step while the colliders overlap. A wall hit calls Kill with
            // killer id 0.
            if (frog.jumpState == JumpState.jumping && other.gameObject.tag == "wall")
            {
                frog.Kill(false, 0);
            }
            else if (frog.jumpState == JumpState.landing && other.gameObject.tag == "frog")
            {
                var onLandFrog = other.GetComponent<BodyCollider>().frog;
                // Example: sizes 3 and 1 with a threshold of 1.5 give a difference of 2, which is
                // enough for a kill.
                var sizeDifference = frog.variables.size - onLandFrog.variables.size;

                if (!onLandFrog.IsJumpCollidable() && sizeDifference >= frog.game.frogSizeSmallerThreshold)
                {
                    // If the killer holds revenge on the victim, the bonus uses the revenge rate
                    // and that revenge is removed and counted.
                    if (FIO.Server.Components.SubServer.instance.CanGetRevenge(frog.frogData.playerId, onLandFrog.frogData.playerId))
                    {
                        frog.AddMultiplier(onLandFrog.variables.size * frog.game.frogRevengeSizeToMultiplierAdd);
                        FIO.Server.Components.SubServer.instance.RemoveRevenge(frog.frogData.playerId, onLandFrog.frogData.playerId, true);
                        frog.AddRevengeKill();
                    }
                    else
                    {
                        frog.AddMultiplier(onLandFrog.variables.size * frog.game.frogKillSizeToMultiplierAdd);
                    }

                    // The victim then gets revenge on the killer. It is added when CanGetRevenge
                    // is false and updated otherwise.
                    if (!FIO.Server.Components.SubServer.instance.CanGetRevenge(onLandFrog.frogData.playerId, frog.frogData.playerId))
                    {
                        FIO.Server.Components.SubServer.instance.AddRevenge(onLandFrog.frogData.playerId, frog.frogData.playerId);
                    }
                    else
                    {
                        FIO.Server.Components.SubServer.instance.UpdateRevenge(onLandFrog.frogData.playerId, frog.frogData.playerId);
                    }

                    frog.AddFrogKill();
                    onLandFrog.Kill(false, frog.frogData.playerId);
                }
            }
        }
	}
}
