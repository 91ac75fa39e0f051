/*
 * Runs one frog on the server, player-driven or autonomous, through fixed physics steps.
 * FixedUpdate reads the cached clock and then drives two nested state machines. The outer one
 * covers the tongue: seeking, then collecting and returning. The inner one, used while seeking,
 * covers movement: idle, rotating, jumping, landing. OnSetHeading and OnJumpFrog only set request
 * flags and targets that the idle and rotating states consume later. Flies are shared with other
 * frogs through server.flies, where Congest/Claim mark this frog's interest and Unclaim/Uncongest
 * release it. Kill ends a life, reports stats, removes the frog from the server maps and returns
 * it to server.frogPool, and OnSpawn resets it for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using Sellerel;
using FIO.Commons;
using FIO.Commons.Components;
using FIO.Frogs;
using FIO.Frogs.Enums;
using FIO.Server.Helpers;
using FIO.Server.PeerHandlers.Sub;
using Sybelor;
using Sybelor.Internals;
using UnityEngine;

namespace FIO.Server.Components
{
    public class ServerFrog : MonoBehaviour
    {
        /// <summary>
        /// Key of this frog in server.frogs; it is also the id passed to a fly's Congest/Claim,
        /// compared with a fly's claimed value, and written into events.
        /// </summary>
        public int frogId;
        
        /// <summary>
        /// Per-life data other code reads: the position copied from the transform each step, the
        /// published rotation, the jump and tongue targets, the fly count and the network and
        /// player ids.
        /// </summary>
        public FrogData frogData = new FrogData();
        /// <summary>
        /// Size-derived stats (jump and tongue ranges, speeds, size) that OnFliesChange recomputes
        /// from the fly count.
        /// </summary>
        public Variables variables = new Variables();

        /// <summary>
        /// Set by Kill and cleared by OnSpawn; while true, FixedUpdate stops after the timeout
        /// check and a repeated Kill returns at once.
        /// </summary>
        public bool killed { get; private set; }
		/// <summary>
		/// When set, the next FixedUpdate kills the frog through the timeout path, whatever the
		/// input time.
		/// </summary>
		public bool forceTimeout;
        public bool disabled;

        /// <summary>
        /// While true, a player frog with autoRotate will not be turned toward a fly outside its
        /// tongue angle by the seeking scan.
        /// </summary>
        public bool mouseDown;
        /// <summary>
        /// Realtime at spawn; Kill reports the time since then as playLength.
        /// </summary>
        public float startTime;
        public int points;
        /// <summary>
        /// The multiplier grows with each score and falls back to 1 once multiplierTimeout has
        /// counted down to zero. bestMultiplier keeps the peak for the stats that Kill sends.
        /// </summary>
        public float multiplier = 1f;
        private float bestMultiplier = 1f;
        private float multiplierTimeout;
        /// <summary>
        /// Counters for this life, raised by AddFrogKill and AddRevengeKill, reset in OnSpawn and
        /// reported by Kill.
        /// </summary>
        private int frogs;
        private int revengeFrogs;
        
        public Transform body;
        public Transform tongueRotator;
        public Transform tongueTip;

        public Game game;
        public SubServer server;

        /// <summary>
        /// Request flags. OnSetHeading sets headingSet and clears jumpSet, OnJumpFrog sets jumpSet,
        /// and the idle and rotating states read and clear them.
        /// </summary>
        private bool headingSet;
        private bool jumpSet;

        /// <summary>
        /// Latest requested target. The state machine copies it into usedTargetPosX/Y so that a
        /// request arriving mid-rotation is picked up at a defined point.
        /// </summary>
        private float targetPosX;
        private float targetPosY;

        public JumpState jumpState;
        private CollectionState collectionState;
        /// <summary>
        /// Realtime at which aiState next flips between hungry and angry.
        /// </summary>
        private float nextAiStateChange;
        /// <summary>
        /// Refreshed by OnJumpFrog and OnSpawn only. If it falls more than
        /// game.frogUserInputTimeout behind realtime, the frog is killed as timed out.
        /// </summary>
        private float lastUserInputTime;

        private AIState aiState;

        /// <summary>
        /// Target the movement states actually use. It can differ from targetPosX/Y, for example
        /// after being clamped to the maximum jump distance.
        /// </summary>
        private float usedTargetPosX;
        private float usedTargetPosY;

        /// <summary>
        /// Each of these is an absolute realtime deadline, not a duration: aiOffset throttles
        /// scans, collectionOffset blocks the tongue after landing, and the others delay rotating,
        /// jumping and landing.
        /// </summary>
        private float aiOffset;
        private float collectionOffset;
        private float jumpOffset;
        private float jumpLatencyOffset;
        private float landingOffset;
        private float rotationLatencyOffset;

        /// <summary>
        /// Time.realtimeSinceStartup cached once per step, so every comparison in that step uses
        /// the same clock value.
        /// </summary>
        private float realtime;
        
        /// <summary>
        /// Fraction of the current jump covered, from 0 up to just below 0.99. It drives the body
        /// scale and IsJumpCollidable.
        /// </summary>
        public float jumpProgress;
        private float jumpDistance;

        /// <summary>
        /// Jump target seen in the previous step; a change of 0.01 or more marks a new jump in
        /// calculateJumpProgress.
        /// </summary>
        private Vector2 oldJumpPos;

        /// <summary>
        /// Tongue state: the world angle the tongue is aimed at, the id of the fly it targets (0
        /// for none), and whether the tongue is still travelling out.
        /// </summary>
        private float collectionRotY;
        private int targetFlyForCollectionId;
        private bool collectionOut;
        
        /// <summary>
        /// Caches the singletons every other method dereferences without checks and gives variables
        /// its game reference. The first AI mood change is scheduled 10 to 120 seconds ahead.
        /// </summary>
        private void Awake()
        {
            game = Game.instance;
            variables.game = game;
            
            server = SubServer.instance;

            nextAiStateChange = Random.Range(Time.realtimeSinceStartup + 10f, Time.realtimeSinceStartup + 120f);
        }

        /// <summary>
        /// Because Unity reports Time.deltaTime as the fixed step inside FixedUpdate, every
        /// MoveTowards speed below is in units, or degrees, per second.
        /// </summary>
        private void FixedUpdate()
        {
            // Position is published before the kill checks, so frogData holds the last position
            // even on the step the frog dies.
            frogData.currentPosX = transform.position.x;
            frogData.currentPosY = transform.position.y;
            realtime = Time.realtimeSinceStartup;

            // The multiplier countdown keeps running while killed. On expiry only values above 1
            // are reset, and the timeout is pinned at 0 so it never goes negative.
            multiplierTimeout -= Time.deltaTime;

            if (multiplierTimeout <= 0f)
            {
                if (multiplier > 1f)
                {
                    multiplier = 1f;
                }

                multiplierTimeout = 0f;
            }
		
            // This check runs before the killed check, but a second Kill returns at once. AI frogs
            // pass it because their jumps go through OnJumpFrog, which refreshes
            // lastUserInputTime.
            if (forceTimeout || lastUserInputTime < realtime - game.frogUserInputTimeout)
            {
                Kill(true);
                return;
            }
            // A dead frog sitting in the pool does nothing further until OnSpawn clears killed.
            if (killed)
            {
                return;
            }

            // Progress must be up to date before setJumping scales the body from it.
            calculateJumpProgress();
            setJumping();
		
            // The movement machine runs only while seeking. While the tongue is out or returning,
            // the frog neither rotates nor jumps.
            switch (collectionState)
            {
                case CollectionState.seeking:
                    // The local angle is zeroed while seeking, because collecting sets the
                    // tongue's world angle, which would otherwise persist into the next seek.
                    tongueRotator.localEulerAngles = Vector3.zero;
                    frogData.collectionState = (int) CollectionState.seeking;

                    switch (jumpState)
                    {
                        case JumpState.idle:
                        {
                            // The mood flips only while idle. Hungry lasts 5 to 30 seconds, then
                            // angry lasts 10 to 120, and the mood decides the fallback AI
                            // behaviour below.
                            if (realtime > nextAiStateChange)
                            {
                                if (aiState == AIState.hungry)
                                {
                                    nextAiStateChange = Random.Range(realtime + 10f, realtime + 120f);
                                    aiState = AIState.angry;
                                }
                                else
                                {
                                    nextAiStateChange = Random.Range(realtime + 5f, realtime + 30f);
                                    aiState = AIState.hungry;
                                }
                            }

                            // A pending request takes priority over the AI scan. Only headingSet
                            // is cleared here; jumpSet survives into the rotating state, which
                            // decides from it whether to jump once facing the target.
                            if (headingSet || jumpSet)
                            {
                                headingSet = false;
								
                                usedTargetPosX = targetPosX;
                                usedTargetPosY = targetPosY;
							
                                rotationLatencyOffset = realtime + game.currentSendRate;

                                jumpState = JumpState.rotating;
                                break;
                            }

                            // The scan runs at most once per game.frogAIOffset and never during
                            // the collection cooldown that begins after landing.
                            if (realtime > collectionOffset && realtime > aiOffset)
                            {
                                aiOffset = realtime + game.frogAIOffset;

                                var bestWeightedTongueRangeDistance = float.PositiveInfinity;
                                var bestWeightedTongueRangeNoCongestionDistance = float.PositiveInfinity;
                                var bestWeightedJumpRangeDistance = float.PositiveInfinity;

                                var bestFlyId = 0;
                                var bestNoCongestionFlyId = 0;
                                var bestJumpFlyId = 0;

                                var counter = 0;
							
                                // Only flies within the maximum tongue distance are fetched, and
                                // at most game.frogAIMaxColliders of them are examined.
                                var colliders = Physics2D.OverlapCircleAll(transform.position, variables.tongueDistance.max, server.flyLayerMask);
                                foreach (var collider in colliders)
                                {
                                    // The counter counts every collider examined, including ones
                                    // without an unclaimed ServerFly.
                                    if (counter >= game.frogAIMaxColliders)
                                    {
                                        break;
                                    }

                                    counter++;
								
                                    var serverFly = collider.GetComponent<ServerFly>();
                                    if (serverFly != null && serverFly.claimed == 0)
                                    {
                                        var distance = Vector2.Distance(transform.position, serverFly.transform.position);
                                        // Distance is weighted by how many frogs already congest
                                        // the fly. For example, distance 2 with 1 congester and
                                        // mult 1.5 gives 2 × (2 × 1.5) = 6. Crowded flies
                                        // therefore lose to slightly farther free ones.
                                        var weighedMaxDistance = distance * ((serverFly.congestion.Count + 1) * game.frogCongestionToBestWeightMult);

                                        if (variables.tongueDistance.InRangeExclusive(distance) && weighedMaxDistance < bestWeightedTongueRangeDistance)
                                        {
                                            var directionToFly = (serverFly.transform.position - transform.position);
                                            directionToFly.z = 0;
                                            directionToFly.Normalize();

                                            var rotY = Mathf.Atan2(directionToFly.y, directionToFly.x) * Mathf.Rad2Deg - 90;
											
                                            // Only flies within game.frogHeadCollectionMinAngle of
                                            // the current facing can be hit by the tongue
                                            // directly. The -90 turns the Atan2 angle, measured
                                            // from +x, into the z rotation that points local up at
                                            // the fly.
                                            if (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, rotY)) < game.frogHeadCollectionMinAngle)
                                            {
                                                bestWeightedTongueRangeDistance = weighedMaxDistance;
                                                bestFlyId = serverFly.flyId;
                                            }
                                            else if (bestFlyId == 0 && weighedMaxDistance < bestWeightedTongueRangeNoCongestionDistance && (frogData.autoRotate && !mouseDown || frogData.networkId == 0 && aiState == AIState.hungry))
                                            {
                                                bestWeightedTongueRangeNoCongestionDistance = weighedMaxDistance;
                                                bestNoCongestionFlyId = serverFly.flyId;
                                            }
                                        }
                                    }
                                }
							
                                // Only a hungry AI frog that found nothing within tongue reach
                                // looks farther out, using the larger jump radius and the same
                                // congestion weighting.
                                if (bestFlyId == 0 && bestNoCongestionFlyId == 0 && frogData.networkId == 0 && aiState == AIState.hungry)
                                {
                                    colliders = Physics2D.OverlapCircleAll(transform.position, variables.jumpDistance.max, server.flyLayerMask);
                                    
                                    counter = 0;
                                    foreach (var collider in colliders)
                                    {
                                        if (counter >= game.frogAIMaxColliders)
                                        {
                                            break;
                                        }

                                        counter++;
								
                                        var serverFly = collider.GetComponent<ServerFly>();
                                        if (serverFly != null && serverFly.claimed == 0)
                                        {
                                            var distance = Vector2.Distance(transform.position, serverFly.transform.position);
                                            var weighedMaxDistance = distance * ((serverFly.congestion.Count + 1) * game.frogCongestionToBestWeightMult);

                                            if (variables.jumpDistance.InRangeExclusive(distance) && weighedMaxDistance < bestWeightedJumpRangeDistance)
                                            {
                                                bestJumpFlyId = serverFly.flyId;
                                                bestWeightedJumpRangeDistance = weighedMaxDistance;
                                            }
                                        }
                                    }
                                }

                                // The direct tongue hit wins over turning, which wins over an AI
                                // jump toward a fly, which wins over the mood fallback. The
                                // ContainsKey checks guard against a fly removed since the scan.
                                if (bestFlyId != 0 && server.flies.ContainsKey(bestFlyId))
                                {
                                    // Congest marks interest without claiming the fly. It is
                                    // undone by Uncongest when the tongue returns, or in the
                                    // release blocks of the later states.
                                    server.flies[bestFlyId].Congest(frogId);

                                    // The tongue's angle is recomputed from the fly's current
                                    // position, and the world angle set below overrides the zeroed
                                    // local angle.
                                    var directionToFly = new Vector3(server.flies[bestFlyId].transform.position.x, server.flies[bestFlyId].transform.position.y, 0) - transform.position;
                                    collectionRotY = Mathf.Atan2(directionToFly.y, directionToFly.x) * Mathf.Rad2Deg - 90;

                                    targetFlyForCollectionId = bestFlyId;
                                    collectionOut = true;

                                    frogData.collectionPosX = server.flies[targetFlyForCollectionId].transform.position.x;
                                    frogData.collectionPosY = server.flies[targetFlyForCollectionId].transform.position.y;
                                    frogData.collectionState = (int) CollectionState.collecting;
                                    
                                    tongueRotator.eulerAngles = new Vector3(0, 0, collectionRotY);
                                    collectionState = CollectionState.collecting;
                                }
                                else if (bestNoCongestionFlyId != 0 && server.flies.ContainsKey(bestNoCongestionFlyId))
                                {
                                    // The turn goes through OnSetHeading, so the next idle step
                                    // enters rotating exactly as it would for a player heading
                                    // request.
                                    AIRotate(server.flies[bestNoCongestionFlyId].transform.position.x, server.flies[bestNoCongestionFlyId].transform.position.y);
                                }
                                else if (bestJumpFlyId != 0 && server.flies.ContainsKey(bestJumpFlyId))
                                {
                                    var direction = server.flies[bestJumpFlyId].transform.position - transform.position;
                                    direction.z = 0;
                                    direction.Normalize();

                                    // The jump stops short of the fly by a value drawn from the
                                    // tongue range. For example, with the fly 8 away and a drawn
                                    // value of 2, the frog lands 6 along the line, 2 short of the
                                    // fly.
                                    var goToPosition = transform.position + direction * (Vector3.Distance(transform.position, server.flies[bestJumpFlyId].transform.position) - variables.tongueDistance.RandomRange(0.3f, 0.6f));
								
                                    AIJump(goToPosition.x, goToPosition.y);
                                }
                                else
                                {
                                    // With nothing to chase, only AI frogs act: a hungry frog
                                    // jumps at random, and an angry one tries to land on a smaller
                                    // frog.
                                    if (frogData.networkId == 0)
                                    {
                                        switch (aiState)
                                        {
                                            case AIState.hungry:
                                                AIJumpRandom();
                                                break;
											
                                            case AIState.angry:
                                                bestWeightedTongueRangeDistance = float.PositiveInfinity;
                                                var bestFrogJumpId = 0;
                                        
                                                foreach (var kvp in server.frogs)
                                                {
                                                    var dist = Vector3.Distance(transform.position, kvp.Value.transform.position);
                                                    var diff = variables.size - kvp.Value.variables.size;
                                                    // A target must not be mid-jump, must be smaller by
                                                    // at least game.frogSizeSmallerThreshold (own size
                                                    // minus theirs), must lie within jump range, and
                                                    // must be the closest such frog.
                                                    // bestWeightedTongueRangeDistance is reused here as
                                                    // a plain distance.
                                                    if (kvp.Value.jumpState != JumpState.jumping && diff >= game.frogSizeSmallerThreshold && dist < bestWeightedTongueRangeDistance && variables.jumpDistance.InRangeExclusive(dist))
                                                    {
                                                        bestWeightedTongueRangeDistance = dist;
                                                        bestFrogJumpId = kvp.Value.frogId;
                                                    }
                                                }

                                                if (bestFrogJumpId != 0 && server.frogs.ContainsKey(bestFrogJumpId))
                                                {
                                                    AIJump(server.frogs[bestFrogJumpId].transform.position.x, server.frogs[bestFrogJumpId].transform.position.y);
                                                }
                                                else
                                                {
                                                    AIJumpRandom();
                                                }

                                                break;
                                        }
                                    }
                                }
                            }
                            break;
                        }

                        // The heading is recomputed every step from usedTargetPosX/Y, so it
                        // follows any retarget picked up below.
                        case JumpState.rotating:
                        {
                            var direction = new Vector3(usedTargetPosX, usedTargetPosY, 0) - transform.position;
                            direction.z = 0;
                            direction.Normalize();

                            var rotY = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;

                            // The published rotation updates at once, while the transform only
                            // starts turning after rotationLatencyOffset, one send interval later.
                            frogData.rotY = (short) Mathf.RoundToInt(rotY);
					
                            if (realtime > rotationLatencyOffset)
                            {
                                // Turning abandons any tongue target; the fly is released only if
                                // this frog holds the claim.
                                if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId))
                                {
                                    if (server.flies[targetFlyForCollectionId].claimed == frogId)
                                    {
                                        server.flies[targetFlyForCollectionId].Unclaim(frogId);
                                        server.flies[targetFlyForCollectionId].Uncongest(frogId);
                                    }
                                    targetFlyForCollectionId = 0;
                                }

                                // A request that arrived during rotation replaces the used target
                                // here; the angle computed above still uses the old target until
                                // the next step.
                                if (headingSet || usedTargetPosX != targetPosX || usedTargetPosY != targetPosY)
                                {
                                    headingSet = false;
                                    
                                    usedTargetPosX = targetPosX;
                                    usedTargetPosY = targetPosY;
                                }

                                // Turns at variables.rotationSpeed degrees per second until within
                                // 0.02 degrees; MoveTowardsAngle takes the short way around 360.
                                if (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, rotY)) > 0.02f)
                                {
                                    transform.eulerAngles = new Vector3(0, 0, Mathf.MoveTowardsAngle(transform.eulerAngles.z, rotY, Time.deltaTime * variables.rotationSpeed));
                                }
                                else
                                {
                                    // Once facing the target, a pending jump request is consumed;
                                    // without one the frog simply returns to idle.
                                    if (jumpSet)
                                    {
                                        jumpSet = false;
                                
                                        var distance = Vector3.Distance(transform.position, new Vector3(usedTargetPosX, usedTargetPosY, 0));
                                        // A target closer than the minimum jump distance cancels
                                        // the jump.
                                        if (distance < variables.jumpDistance.min)
                                        {
                                            jumpState = JumpState.idle;
                                        }
                                        else
                                        {
                                            // A target that is too far is moved along the same
                                            // line to the maximum. For example, a target 8 away
                                            // with a maximum of 5 becomes the point 5 away.
                                            if (distance > variables.jumpDistance.max)
                                            {
                                                var dir = new Vector3(usedTargetPosX, usedTargetPosY, 0) - transform.position;
                                                dir.z = 0;
                                                dir.Normalize();

                                                var goToPosition = transform.position + dir * variables.jumpDistance.max;
										
                                                usedTargetPosX = goToPosition.x;
                                                usedTargetPosY = goToPosition.y;
                                                
                                                distance = variables.jumpDistance.max;
                                            }

                                            // The actual movement waits one send interval after
                                            // jumpOffset passes.
                                            jumpLatencyOffset = realtime + game.currentSendRate;
                                            jumpState = JumpState.jumping;
                                        }
                                    }
                                    else
                                    {
                                        jumpState = JumpState.idle;
                                    }

                                    // This deadline is set on every exit from rotating, including
                                    // a cancelled jump. Player frogs wait a fixed delay, AI frogs
                                    // a random one.
                                    if (frogData.networkId > 0)
                                    {
                                        jumpOffset = realtime + game.frogJumpOffset;
                                    }
                                    else
                                    {
                                        jumpOffset = realtime + game.frogAIJumpOffset.Random();
                                    }
                                }
                            }
                            break;
                        }
					
                        case JumpState.jumping:
                        {
                            // Jumping also abandons any tongue target, releasing the fly only if
                            // this frog holds the claim.
                            if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId))
                            {
                                if (server.flies[targetFlyForCollectionId].claimed == frogId)
                                {
                                    server.flies[targetFlyForCollectionId].Unclaim(frogId);
                                    server.flies[targetFlyForCollectionId].Uncongest(frogId);
                                }
                                targetFlyForCollectionId = 0;
                            }

                            // After jumpOffset, the jump target is published in frogData, which
                            // lets calculateJumpProgress detect the new jump on the next step.
                            if (realtime > jumpOffset)
                            {
                                frogData.jumpPosX = usedTargetPosX;
                                frogData.jumpPosY = usedTargetPosY;

                                // Moves at variables.movementSpeed until within 0.01 of the
                                // target, then schedules the landing pause, fixed for players and
                                // random for AI.
                                if (realtime > jumpLatencyOffset)
                                {
                                    var distance = Vector3.Distance(transform.position, new Vector3(usedTargetPosX, usedTargetPosY, 0));
                                    if (distance > 0.01f)
                                    {
                                        transform.position = Vector3.MoveTowards(transform.position, new Vector3(usedTargetPosX, usedTargetPosY, 0), Time.deltaTime * variables.movementSpeed);
                                    }
                                    else
                                    {
                                        if (frogData.networkId > 0)
                                        {
                                            landingOffset = realtime + game.frogLandingOffset;
                                        }
                                        else
                                        {
                                            landingOffset = realtime + game.frogAILandingOffset.Random();
                                        }
                                        jumpState = JumpState.landing;
                                    }
                                }
                            }
                            else
                            {
                                // Before jumpOffset passes, a new heading aborts the jump.
                                // OnSetHeading has already cleared jumpSet, so rotating will not
                                // restart the old jump.
                                if (headingSet)
                                {
                                    rotationLatencyOffset = realtime + game.currentSendRate;
                                    jumpState = JumpState.rotating;
                                }
                            }
                            break;
                        }

                        case JumpState.landing:
                        {
                            if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId))
                            {
                                if (server.flies[targetFlyForCollectionId].claimed == frogId)
                                {
                                    server.flies[targetFlyForCollectionId].Unclaim(frogId);
                                    server.flies[targetFlyForCollectionId].Uncongest(frogId);
                                }
                                targetFlyForCollectionId = 0;
                            }

                            // After the landing pause, the tongue is blocked until
                            // collectionOffset and another jump is delayed until jumpOffset.
                            if (realtime > landingOffset)
                            {
                                collectionOffset = realtime + game.frogCollectionOffset;
                                if (frogData.networkId > 0)
                                {
                                    jumpOffset = realtime + game.frogJumpOffset;
                                }
                                else
                                {
                                    jumpOffset = realtime + game.frogAIJumpOffset.Random();
                                }
                                jumpState = JumpState.idle;
                            }
                            break;
                        }
                    }
                    break;
                
                case CollectionState.collecting:
                {
                    // The tongue keeps extending only while the target fly exists and is free or
                    // claimed by this frog. Otherwise the code below retracts it without reward.
                    if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId) && collectionOut)
                    {
                        if (server.flies[targetFlyForCollectionId].claimed == 0 || server.flies[targetFlyForCollectionId].claimed == frogId)
                        {
                            if (Vector3.Distance(tongueTip.position, server.flies[targetFlyForCollectionId].transform.position) > 0.01f)
                            {
                                // The tip chases the fly's current position at
                                // variables.tongueSpeed, so a moving fly is tracked.
                                tongueTip.position = Vector3.MoveTowards(tongueTip.position, server.flies[targetFlyForCollectionId].transform.position, Time.deltaTime * variables.tongueSpeed);
                            }
                            else
                            {
                                // On contact the fly is claimed and told which frog holds it, and
                                // collectionOut is cleared, so from the next step only the
                                // returning code runs.
                                server.flies[targetFlyForCollectionId].Claim(frogId);
                                server.flies[targetFlyForCollectionId].flyData.targetFrogId = frogId;
                                collectionOut = false;
                            }
                            // This break leaves the switch, so the returning code runs only once
                            // the tongue stops extending or loses its fly.
                            break;
                        }
                    }
                    // Uncongest runs on every returning step, freeing the fly's congestion slot
                    // whether or not it was caught.
                    frogData.collectionState = (int) CollectionState.returning;
                    
                    if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId))
                    {
                        server.flies[targetFlyForCollectionId].Uncongest(frogId);
                    }
                    
                    // The tongue is retracted in local space back to the frog's origin.
                    if (Vector3.Distance(tongueTip.localPosition, new Vector3(0, 0, 0)) > 0.01f)
                    {
                        tongueTip.localPosition = Vector3.MoveTowards(tongueTip.localPosition, new Vector3(0, 0, 0), Time.deltaTime * variables.tongueSpeed);
                    }
                    else
                    {
                        // Reward only if the fly still exists and this frog still holds the claim.
                        // OnFliesChange is called right after the fly count rises, so size and
                        // ranges grow before points are added, and the fly is killed last.
                        if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId) && server.flies[targetFlyForCollectionId].claimed == frogId)
                        {
                            frogData.flies++;
                            OnFliesChange();
                            
                            AddPointsAndMultiplier(game.frogCollectionPointsAdd, game.frogCollectionMultiplierAdd);
                            
                            server.flies[targetFlyForCollectionId].Kill();
                        }
                        targetFlyForCollectionId = 0;
                        collectionState = CollectionState.seeking;
                    }
                    break;
                }
            }

            // Applied every step, so a size change from OnFliesChange shows on the next physics
            // step.
            transform.localScale = new Vector3(variables.size, variables.size, 0);
        }

        public void AddFrogKill()
        {
            frogs++;
        }

        public void AddRevengeKill()
        {
            revengeFrogs++;
        }

        /// <summary>
        /// Raises the multiplier without adding points, restarts the expiry countdown, and sends
        /// the owner the current points and multiplier when the frog has a network peer.
        /// </summary>
        public void AddMultiplier(float amount)
        {
            multiplier += amount;
            if (multiplier > bestMultiplier)
            {
                bestMultiplier = multiplier;
            }

            multiplierTimeout = game.frogMultiplierTimeout;

            if (frogData.networkId > 0)
            {
                var peer = server.clientServer.GetPeer<RemoteClient>(frogData.networkId);
                if (peer != null)
                {
                    var writer = peer.PrepareEvent(EventCode.pointsUpdated);
                    writer.WriteInt(frogId);
                    writer.WriteInt(points);
                    writer.WriteFloat(multiplier);
                    peer.SendEvent(Channel.reliable);
                }
            }
        }

        /// <summary>
        /// The added multiplier applies before scoring. For example, multiplier 1 plus 0.5 with 10
        /// points adds RoundToInt(10 × 1.5) = 15. The parameters shadow the fields, hence the this.
        /// prefixes.
        /// </summary>
        public void AddPointsAndMultiplier(float points, float multiplier)
        {
            this.multiplier += multiplier;
            if (this.multiplier > bestMultiplier)
            {
                bestMultiplier = this.multiplier;
            }

            multiplierTimeout = game.frogMultiplierTimeout;
            
            this.points += Mathf.RoundToInt(points * this.multiplier);

            if (frogData.networkId > 0)
            {
                var peer = server.clientServer.GetPeer<RemoteClient>(frogData.networkId);
                if (peer != null)
                {
                    var writer = peer.PrepareEvent(EventCode.pointsUpdated);
                    writer.WriteInt(frogId);
                    writer.WriteInt(this.points);
                    writer.WriteFloat(this.multiplier);
                    peer.SendEvent(Channel.reliable);
                }
            }
        }

        /// <summary>
        /// The AI wrappers use the same entry points as player input, so AI and player requests
        /// share one path through the state machine.
        /// </summary>
        private void AIRotate(float posX, float posY)
        {
            OnSetHeading(posX, posY);
        }

        private void AIJump(float posX, float posY)
        {
            OnJumpFrog(posX, posY);
        }

        /// <summary>
        /// Picks a point in a square reaching the maximum jump distance from the frog on each axis,
        /// then clamps it inside a border that shrinks as the frog grows.
        /// </summary>
        private void AIJumpRandom()
        {
            var randomPosition = new Vector2(Random.Range(transform.position.x - variables.jumpDistance.max, transform.position.x + variables.jumpDistance.max),
                Random.Range(transform.position.y - variables.jumpDistance.max, transform.position.y + variables.jumpDistance.max));

            // For example, worldSize 100 and size 3 give a border of 50 - 10 = 40, so each
            // coordinate is clamped to the range -40 to 40.
            var border = game.worldSize/2f - (variables.size + 7f);

            if (randomPosition.x < -border)
            {
                randomPosition.x = -border;
            }
            if (randomPosition.x > border)
            {
                randomPosition.x = border;
            }
            if (randomPosition.y < -border)
            {
                randomPosition.y = -border;
            }
            if (randomPosition.y > border)
            {
                randomPosition.y = border;
            }

            OnJumpFrog(randomPosition.x, randomPosition.y);
        }

        /// <summary>
        /// Progress is the fraction of the starting distance already covered. For example, a jump
        /// that starts 4 away with 1 remaining gives 1 - 1/4 = 0.75.
        /// </summary>
        public void calculateJumpProgress()
        {
            var jumpPos = new Vector2(frogData.jumpPosX, frogData.jumpPosY);

            // A new jump target resets progress and records the starting distance. Because
            // frogData.jumpPosX/Y only changes in the jumping state, repeating the same target is
            // not seen as a new jump.
            if (Vector2.Distance(oldJumpPos, jumpPos) >= 0.01f)
            {
                jumpProgress = 0;
                jumpDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y), jumpPos);
            }

            if (jumpDistance > 0)
            {
                // A zero starting distance, for example after OnSpawn, yields 0 and avoids a
                // division by zero.
                jumpProgress = 1 - Vector2.Distance(new Vector2(transform.position.x, transform.position.y), jumpPos) / jumpDistance;
            }
            else
            {
                jumpProgress = 0;
            }
		
            // Values of 0.99 or more are treated as landed, so at rest the body is back to normal
            // size.
            if (jumpProgress >= 0.99f)
            {
                jumpProgress = 0;
            }
		
            oldJumpPos = new Vector2(frogData.jumpPosX, frogData.jumpPosY);
        }

        /// <summary>
        /// A frog can only be hit in the middle part of a jump. For example, a threshold of 0.2
        /// makes progress from 0.2 to 0.8 collidable.
        /// </summary>
        public bool IsJumpCollidable()
        {
            return jumpProgress >= game.frogJumpCollisionThreshold && jumpProgress <= 1f - game.frogJumpCollisionThreshold;
        }

        public void setJumping()
        {
            body.localScale = Vector3.one * getBodySizeByJump();
        }
	
        /// <summary>
        /// The body scale rises linearly to game.frogJumpBodyMaxSize at the halfway point, then
        /// falls back to 1. For example, with a maximum of 1.4, progress 0.25 gives 1.2, 0.5 gives
        /// 1.4 and 0.75 gives 1.2.
        /// </summary>
        private float getBodySizeByJump()
        {
            if (jumpProgress <= 0.5f)
            {
                return 1f + (game.frogJumpBodyMaxSize - 1f) * (jumpProgress / 0.5f);
            }
            return 1f + (game.frogJumpBodyMaxSize - 1f) * (1 - jumpProgress) * 2;
        }

        /// <summary>
        /// Only records the request; the idle or rotating state acts on it. Clearing jumpSet turns
        /// any pending jump into a plain turn. This does not refresh lastUserInputTime.
        /// </summary>
        public void OnSetHeading(float posX,  float posY)
        {
            headingSet = true;
            jumpSet = false;

            targetPosX = posX;
            targetPosY = posY;
        }
	
        /// <summary>
        /// Only records the request and refreshes the input timeout. The frog first rotates toward
        /// the target, then jumps once facing it.
        /// </summary>
        public void OnJumpFrog(float posX, float posY)
        {
            lastUserInputTime = Time.realtimeSinceStartup;
		
            jumpSet = true;

            targetPosX = posX;
            targetPosY = posY;
        }

        /// <summary>
        /// Resets all per-life state for a frog taken from the pool. The caller must set
        /// frogData.currentPosX/Y, rotY and flies beforehand, because they are read here rather
        /// than reset.
        /// </summary>
        public void OnSpawn()
        {
            lastUserInputTime = Time.realtimeSinceStartup;
            
            killed = false;
            
            jumpDistance = 0;
            jumpProgress = 0;
            oldJumpPos = Vector3.zero;
            
            disabled = false;
            mouseDown = false;

            points = 0;
            multiplier = 1f;
            bestMultiplier = 1f;
            multiplierTimeout = 0f;
            startTime = Time.realtimeSinceStartup;
            frogs = 0;
            revengeFrogs = 0;

            headingSet = false;
            jumpSet = false;

            targetPosX = 0f;
            targetPosY = 0f;

            jumpState = JumpState.idle;
            collectionState = CollectionState.seeking;

            usedTargetPosX = 0;
            usedTargetPosY = 0;
            
            collectionRotY = 0;
            collectionOut = false;
            targetFlyForCollectionId = 0;
            tongueTip.localPosition = Vector3.zero;
            
            // The transform is placed from frogData, because FixedUpdate will overwrite frogData's
            // position from the transform.
            transform.position = new Vector3(frogData.currentPosX, frogData.currentPosY);
            transform.eulerAngles = new Vector3(0, 0, frogData.rotY);
            
            // Recomputes size and ranges from the carried fly count before the scale is applied.
            OnFliesChange();
            
            transform.localScale = new Vector3(variables.size, variables.size, 1f);
            
            setJumping();
        }

        /// <summary>
        /// Size grows linearly with flies and is clamped to game.frogSize. For example, a minimum
        /// of 1, a multiplier of 0.1 and 20 flies give 3, if that is within range. The flag passed
        /// tells variables whether this frog has no network id.
        /// </summary>
        public void OnFliesChange()
        {
            variables.Update(game.frogSize.Clamp(game.frogSize.min + frogData.flies * game.frogFliesToSizeMult), frogData.networkId == 0);
        }

        /// <summary>
        /// The killed guard makes repeated calls harmless. byPlayerId names the killer and stays 0
        /// for timeouts.
        /// </summary>
        public void Kill(bool timeout = false, int byPlayerId = 0)
        {
            if (killed)
            {
                return;
            }
                
            killed = true;

            // A claimed or congested fly is released so other frogs can take it.
            if (targetFlyForCollectionId > 0 && server.flies.ContainsKey(targetFlyForCollectionId))
            {
                server.flies[targetFlyForCollectionId].Unclaim(frogId);
                server.flies[targetFlyForCollectionId].Uncongest(frogId);
            }

            // The number of flies dropped comes from a curve over the normalized size, rounded.
            // The spread widens with the frog's size.
            var dropAmount = Mathf.RoundToInt(game.frogFlySpawnAmount.GetValue(variables.sizeNormalized));
            var digestSize = variables.size + game.frogSizeToFlySpawnSpread;
            
            server.SpawnFliesOnFrogDeath(transform.position, dropAmount, digestSize);
            
            // Timeouts broadcast only the frog id; kills also send the death position. Both go
            // over the sequenced reliable channel.
            if (timeout)
            {
                server.clientServer.PrepareEvent(EventCode.frogTimedOut).WriteInt(frogId);
                server.clientServer.BroadcastEvent(Channel.reliableSequenced);
            }
            else
            {
                var writer = server.clientServer.PrepareEvent(EventCode.frogKilled);
                writer.WriteInt(frogId);
                writer.WriteFloat(transform.position.x);
                writer.WriteFloat(transform.position.y);
                server.clientServer.BroadcastEvent(Channel.reliableSequenced);
            }
            
            // Everything the request and its callbacks need is copied into locals, so a later
            // OnSpawn of this pooled frog cannot change what is reported. The local revengeFrogs
            // shadows the field.
            var coins = Mathf.RoundToInt(points * game.frogPointsToCoinsMult);

            var playerId = frogData.playerId;
            var thispoints = points;
            var highestMultiplier = bestMultiplier;
            var flies = frogData.flies;
            var frogAmount = frogs;
            var revengeFrogs = this.revengeFrogs;
            
            var networkId = frogData.networkId;

            Api.Post(new Request().secure().endpoint("/players/create_stats")
                    .parameters(new Hashtable
                    {
                        {
                            "data", new Hashtable
                            {
                                { "playerId", playerId},
                                { "killerPlayerId", byPlayerId},
                                { "points", thispoints},
                                { "coins", coins},
                                { "multiplier", highestMultiplier},
                                { "flies", flies},
                                { "frogs", frogAmount},
                                { "revengeFrogs", revengeFrogs},
                                { "playLength", Time.realtimeSinceStartup - startTime},
                            }
                        }
                    })
                    .onError(error =>
                    {
                        Debug.LogErrorFormat("Could not record stats: " + error);
                    })
                    .onSuccess(resp =>
                    {
                        // Only frogs with a network peer get the end-of-game summary. A null
                        // killer name is reported as "Unknown", and the stat id and best scores
                        // are parsed from the response.
                        if (networkId > 0)
                        {
                            var killedBy = resp["data"]["killerPlayername"] != null ? resp["data"]["killerPlayername"].ToString() : "Unknown";
                            
                            var peer = server.clientServer.GetPeer(networkId);
                            if (peer != null)
                            {
                                var writer = peer.PrepareEvent(EventCode.endOfGamePhase);
                                writer.WriteInt(int.Parse(resp["data"]["statId"].ToString()));
                                writer.WriteInt(byPlayerId);
                                writer.WriteString(killedBy);
                                writer.WriteInt(coins);
                                writer.WriteInt(thispoints);
                                writer.WriteInt(int.Parse(resp["data"]["bestPointsToday"].ToString()));
                                writer.WriteInt(int.Parse(resp["data"]["bestPointsAllTime"].ToString()));
                                peer.SendEvent(Channel.reliable);
                            }
                        }
                    })
            );

            
            // The killing player's frog, if it still exists and has a peer, is sent a kill event.
            if (server.playerIdToFrogId.ContainsKey(byPlayerId))
            {
                var byFrog = server.frogs[server.playerIdToFrogId[byPlayerId]];
                if (byFrog.frogData.networkId != 0)
                {
                    var byPeer = server.clientServer.GetPeer(byFrog.frogData.networkId);
                    if (byPeer != null)
                    {
                        byPeer.PrepareAndSendEvent(EventCode.kill, Channel.reliable);
                    }
                }
            }
             
            
            // The frog is removed from the server maps before the frog count is updated, so the
            // count no longer includes it.
            server.frogIdToPlayerId.Remove(frogId);
            server.playerIdToFrogId.Remove(frogData.playerId);
            server.frogs.Remove(frogId);
            game.SetFrogCount(server.frogs.Count);
            
            // The frog is deactivated and pooled for reuse; OnSpawn must run before it is used
            // again.
            gameObject.SetActive(false);
            server.frogPool.Add(this);
        }
    }
}
