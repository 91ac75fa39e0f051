/*
 * Runs one pooled frog on the client. It draws the frog's movement, tongue, jump animation, audio,
 * nameplate and map icon from the networked frogData and the size values in variables. For the
 * local player's frog it also reads the mouse and sends heading and jump requests through the
 * server peer. Update applies the data each frame. LateUpdate then runs calculateJumpProgress,
 * animate and setJumping in that order, because the last two read the jumpProgress the first one
 * computes. OnSpawn must follow a fill of frogData. OnKill pools the frog at once, while OnTimeOut
 * starts a fade after which Update pools it.
 */
using Sybelor;
using Sybelor.Internals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FIO.Frogs.Enums;
using FIO.Commons.Components;
using FIO.Server.Components;
using FIO.Server.Helpers;
using FIO.Server.PeerHandlers.Client;
using FIO.UI.Components;
using System.Collections.Generic;
using System.Linq;

namespace FIO.Frogs.Components {
	public class Frog : MonoBehaviour {

		public int frogId;
		public bool automate = false;
		public float points = 0f;
		public float multiplier = 1f;
		/// <summary>
		/// Set by OnTimeOut. While true, Update only fades the sprites out, and LateUpdate keeps
		/// both audio sources silent.
		/// </summary>
		public bool timingOut = false;
		public bool animationAssetLoaded = false;
		public FrogAnimator frogAnimator;
		public AudioSource loopAudioSource;
		public AudioSource oneShotAudioSource;
		public Transform body;
		public Transform shadow;
		public Transform tongueRotator;
		private MapIcon mapIcon;
		private Nameplate nameplate;
		public Transform tongueTip;
		public Transform tongueBase;
		public Game game;
		public LocalSub peer;
		private UIManager ui;
		private Vector3 lastMousePos = Vector3.zero;
		/// <summary>
		/// Realtime timestamp before which no further heading update is sent while the mouse is
		/// held.
		/// </summary>
		private float nextMouseDownUpdate = 0f;
		private bool friend = false;
		private bool revenge = false;
		private float collectionRotY = 0f;
		private Vector2 oldCollectionPos = Vector2.zero;
		private float targetRotY = 0f;
		private List<RaycastResult> mouseCheckResults = new List<RaycastResult>();
		private PointerEventData mousePointerEventData;
		/// <summary>
		/// Heading locked for the current jump. Zero marks it as not yet computed, so it is
		/// computed once when movement starts and cleared when the frog reaches its jump target.
		/// </summary>
		private float correctY = 0f;
		private float fadeInAlpha;
		/// <summary>
		/// Collection state of the previous frame, kept so the gulp sound plays only on the frame
		/// the tongue enters the collecting state.
		/// </summary>
		private NetworkedCollectionState oldNetworkCollectionState = NetworkedCollectionState.none;
		/// <summary>
		/// Realtime of the last jump request or spawn. The three flags below record which idle
		/// warnings have already been shown since then.
		/// </summary>
		private float lastJumpTime = 0f;
		private bool lastInputFirstWarning = false;
		private bool lastInputSecondWarning = false;
		private bool lastInputThirdWarning = false;
		/// <summary>
		/// Fraction of the current jump covered, from 0 up to just under 0.95. Zero means no jump
		/// is in progress.
		/// </summary>
		public float jumpProgress = 0f;
		private float jumpDistance;
		private Vector2 oldJumpPos = Vector2.zero;
		/// <summary>
		/// Frame shift applied to the landing animation when it starts from the take-off state
		/// rather than from mid-air.
		/// </summary>
		private int landingFrameOffset = 0;
		public float tongueTipToBaseScaleMult = 0.89f;
		public float tongueBaseMinSize = 0.4f;
		public float tongueBaseMaxSize = 1.4f;
		private float timeoutAlpha = 1f;
		/// <summary>
		/// Scratch colour reused for alpha and tint edits so each edit does not build a new Color.
		/// </summary>
		private Color c = Color.white;
		private JumpAnimationState jumpAnimationState = JumpAnimationState.idle;
		/// <summary>
		/// Z angle from the previous animate call, used to tell the turn direction.
		/// </summary>
		private float oldRotY = 0f;
		/// <summary>
		/// Target volume for the loop audio source, which LateUpdate eases toward at 5 units per
		/// second.
		/// </summary>
		private float loopVolume = 0f;
		private int oldFlies = 0;
		public FrogData frogData = new FrogData();
		/// <summary>
		/// Renderers whose alpha is faded and whose camera visibility defines IsVisible. The body
		/// animator's renderer is added when its asset loads.
		/// </summary>
		public List<SpriteRenderer> visibleSprites = new List<SpriteRenderer>();
		public Variables variables = new Variables();

		private void Awake() {

			game = Game.instance;
			variables.game = game;
			ui = UIManager.instance;
			// peer is only set when a ClientServer instance exists. Update sends the local frog's
			// input through it.
			if (ClientServer.instance)
				peer = ClientServer.instance.subServerClient.GetPeer<LocalSub>();
			mousePointerEventData = new PointerEventData(EventSystem.current);
		}

		/// <summary>
		/// Returns true only while the left button is held and the pointer is over no UI element
		/// hit by the EventSystem raycast, so clicks on UI do not steer the frog. The result list
		/// and event data are reused across calls.
		/// </summary>
		public bool mouseButton() {

			mouseCheckResults.Clear();
			mousePointerEventData.position = Input.mousePosition;
			EventSystem.current.RaycastAll(mousePointerEventData, mouseCheckResults);
			return Input.GetMouseButton(0) && !(mouseCheckResults.Count > 0);
		}

		/// <summary>
		/// Same UI filter as mouseButton, but true only on the frame the left button is released.
		/// </summary>
		public bool mouseButtonUp() {

			mouseCheckResults.Clear();
			mousePointerEventData.position = Input.mousePosition;
			EventSystem.current.RaycastAll(mousePointerEventData, mouseCheckResults);
			return Input.GetMouseButtonUp(0) && !(mouseCheckResults.Count > 0);
		}

		private void Update() {

			if (timingOut) {
			
				// Alpha drops by one per second, so it goes from 1 to 0.01 in about 0.99 s. After
				// that the frog is deactivated and put back into game.frogPool. The return skips
				// every other per-frame step while the fade runs.
				if (timeoutAlpha > 0.01f) {

					timeoutAlpha -= Time.deltaTime;
					foreach (SpriteRenderer v in visibleSprites) {

						c = v.color;
						c.a = timeoutAlpha;
						v.color = c;
					}
				}
				else {

					gameObject.SetActive(false);
					game.frogPool.Add(this);
				}

				return;
			}

			//frog is yours - input mode
			if (frogData.playerId == Game.instance.player.id) {

				ui.Lobby_Close();

				// With a timeout T, the warnings fire once each at 0.5T, 0.75T and 0.9T after the
				// last jump; for T = 60 that is 30, 45 and 54 s. Because of the else-if chain, at
				// most one warning appears per frame. A jump clears all three flags.
				if (!lastInputFirstWarning && lastJumpTime + game.frogUserInputTimeout * 0.5f < Time.realtimeSinceStartup) {

					lastInputFirstWarning = true;
					ui.AddCentralFloatingMessage("AFK WARNING: jump or be removed!", game.contextColorRevenge);
				}
				else if (!lastInputSecondWarning && lastJumpTime + game.frogUserInputTimeout * 0.75f < Time.realtimeSinceStartup) {

					lastInputSecondWarning = true;
					ui.AddCentralFloatingMessage("AFK WARNING: jump or be removed!", game.contextColorRevenge);
				}
				else if (!lastInputThirdWarning && lastJumpTime + game.frogUserInputTimeout * 0.9f < Time.realtimeSinceStartup) {

					lastInputThirdWarning = true;
					ui.AddCentralFloatingMessage("AFK WARNING: jump or be removed!", game.contextColorRevenge);
				}

				// The owner's own nameplate is eased toward zero alpha with a lerp factor of
				// deltaTime × 0.5.
				if (nameplate != null && nameplate.text.color.a > 0) {

					c.r = nameplate.text.color.r;
					c.g = nameplate.text.color.g;
					c.b = nameplate.text.color.b;
					c.a = 0;
					nameplate.text.color = Color.Lerp(nameplate.text.color, c, Time.deltaTime * 0.5f);
				}

				if (ui != null) {

					ui.Score_Set(points);
					ui.Multiplier_Set(multiplier);
				}

				//input is a mouse button down
				if (mouseButton()) {
					Vector3 pos = game.mainCameraCamera.ScreenToWorldPoint(Input.mousePosition);

					// A heading is sent only when the cursor has moved more than 0.15 world units
					// and at most once per currentSendRate seconds. It uses the unreliable
					// channel, because each later heading replaces the earlier one.
					if (Vector3.Distance(pos, lastMousePos) > 0.15f && Time.realtimeSinceStartup > nextMouseDownUpdate) {

						nextMouseDownUpdate = Time.realtimeSinceStartup + game.currentSendRate;
						lastMousePos = pos;

						Writer v = peer.PrepareOperationRequest(OperationCode.setFrogHeading);
						v.WriteInt(frogId);
						v.WriteFloat(pos.x);
						v.WriteFloat(pos.y);
						peer.SendOperationRequest(Channel.unreliable);
					}
				}
				//input is a mouse button up
				else if (mouseButtonUp()) {

					// Releasing the button counts as a jump. It resets the idle timer and
					// warnings, then sends the release point on the reliable channel.
					lastJumpTime = Time.realtimeSinceStartup;
					lastInputFirstWarning = lastInputSecondWarning = lastInputThirdWarning = false;

					Vector3 pos = game.mainCameraCamera.ScreenToWorldPoint(Input.mousePosition);

					Writer v = peer.PrepareOperationRequest(OperationCode.jumpFrog);
					v.WriteInt(frogId);
					v.WriteFloat(pos.x);
					v.WriteFloat(pos.y);
					peer.SendOperationRequest(Channel.reliable);
				}

				//rank changes etc
				updateFrogContexts();
			}
			else {
				
				// Other players' frogs fade in at 2 alpha per second, about 0.5 s in total, while
				// on screen. Off screen they become fully opaque at once.
				if (fadeInAlpha < 1) {

					if (IsVisible()) {

						fadeInAlpha += Time.deltaTime * 2;
						fadeInAlpha = Mathf.Clamp(fadeInAlpha, 0f, 1f);
					}
					else {

						fadeInAlpha = 1f;
					}

					foreach (SpriteRenderer s in visibleSprites) {

						c = s.color;
						c.a = fadeInAlpha;
						s.color = c;
					}
					c = nameplate.text.color;
					c.a = fadeInAlpha;
					nameplate.text.color = c;
				}
			}

			revenge = game.revengeList.ContainsKey(frogData.playerId);
			// The friend flag excludes the local frog, and in the checks below friend takes
			// precedence over revenge.
			friend = game.friendPlayerids.Contains(frogData.playerId) && (frogData.playerId != Game.instance.player.id);

			if (friend) {
				mapIcon.outerIcon.enabled = true;
				mapIcon.outerIcon.color = new Color(game.contextColorFriend.r, game.contextColorFriend.g, game.contextColorFriend.b, 0.9f);
				nameplate.text.color = game.contextColorFriend;
			}
			else if (revenge) {
				mapIcon.outerIcon.enabled = true;
				mapIcon.outerIcon.color = new Color(game.contextColorRevenge.r, game.contextColorRevenge.g, game.contextColorRevenge.b, 0.9f);
				nameplate.text.color = game.contextColorRevenge;
			}
			else {
				if (mapIcon != null) mapIcon.outerIcon.enabled = false;
				if (nameplate != null) {

					c = nameplate.text.color;
					c.r = 1f;
					c.g = 1f;
					c.b = 1f;
					nameplate.text.color = c;
				}
			}

			// The tongue angle is recomputed only when the collection target changes. Atan2
			// measures from +X, and subtracting 90 makes 0 point along +Y; for example, a target
			// straight to the right gives -90.
			if (oldCollectionPos.x != frogData.collectionPosX || oldCollectionPos.y != frogData.collectionPosY) {

				var collectionPos = new Vector3(frogData.collectionPosX, frogData.collectionPosY, 0f);
				var dir = collectionPos - transform.position;
				collectionRotY = (Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg) - 90;
			}
			oldCollectionPos.x = frogData.collectionPosX;
			oldCollectionPos.y = frogData.collectionPosY;

			switch ((NetworkedCollectionState)frogData.collectionState) {

				// During collecting, the gulp plays on entry and the tip moves toward the world
				// target. Its local x and z are then zeroed so it stays on the rotator's axis and
				// only the local y length changes.
				case NetworkedCollectionState.collecting: {

					if (oldNetworkCollectionState != NetworkedCollectionState.collecting) {
						PlayOneShot(game.frogGulpClip);
					}

					tongueRotator.eulerAngles = new Vector3(0, 0, collectionRotY);
					tongueTip.transform.position = Vector3.MoveTowards(tongueTip.transform.position, new Vector3(frogData.collectionPosX, frogData.collectionPosY, 0f), Time.deltaTime * variables.tongueSpeed);

					var v = tongueTip.localPosition;
					v.x = v.z = 0;
					tongueTip.localPosition = v;
					break;
				}
				case NetworkedCollectionState.returning: {

					tongueRotator.eulerAngles = new Vector3(0, 0, collectionRotY);
					// When returning, the tip moves back to the base at 1.2 times the tongue
					// speed.
					tongueTip.transform.localPosition = Vector3.MoveTowards(tongueTip.transform.localPosition, Vector3.zero, Time.deltaTime * variables.tongueSpeed * 1.2f);
					break;
				}
				default: {
				
					tongueTip.transform.localPosition = Vector3.MoveTowards(tongueTip.transform.localPosition, Vector3.zero, Time.deltaTime * variables.tongueSpeed);
					break;
				}
			}

			oldNetworkCollectionState = (NetworkedCollectionState)frogData.collectionState;

			// The base's y scale follows the tip's local y times tongueTipToBaseScaleMult. Its x
			// scale narrows from max toward min as the tip nears tongueDistance.max / size. For
			// example, with min 0.4, max 1.4 and the tip at half that reach, x = 1.4 − 0.5 × 1.0 =
			// 0.9.
			var b = tongueBase.localScale;
			b.y = tongueTip.localPosition.y * tongueTipToBaseScaleMult;
			b.x = Mathf.Max(tongueBaseMinSize, tongueBaseMaxSize - (tongueTip.localPosition.y / (variables.tongueDistance.max / variables.size)) * (tongueBaseMaxSize - tongueBaseMinSize));
			tongueBase.localScale = b;

			if (IsVisible()) {

				// While the frog is away from its jump target, any live collection is cancelled
				// and the frog faces the heading locked at the start of the move. Once it arrives,
				// correctY is cleared and the networked rotation takes over.
				if (transform.position.x != frogData.jumpPosX || transform.position.y != frogData.jumpPosY) {

					//cancel any live collection
					frogData.collectionState = (byte)NetworkedCollectionState.idle;

					if (correctY == 0f) {

						Vector3 tempLookAtPos = new Vector2(frogData.jumpPosX, frogData.jumpPosY);
						var tempLookAtDir = tempLookAtPos - transform.position;
						tempLookAtDir.z = 0;
						tempLookAtDir.Normalize();
						correctY = (Mathf.Atan2(tempLookAtDir.y, tempLookAtDir.x) * Mathf.Rad2Deg) - 90;
					}

					transform.eulerAngles = new Vector3(0f, 0f, correctY);
					transform.position = Vector2.MoveTowards(transform.position, new Vector2(frogData.jumpPosX, frogData.jumpPosY), Time.deltaTime * variables.movementSpeed);
				}
				else {
					correctY = 0f;
					if (targetRotY != frogData.rotY) {

						// targetRotY steps toward rotY at rotationSpeed degrees per second. The
						// transform then lerps toward targetRotY, which adds a second layer of
						// smoothing.
						targetRotY = Mathf.MoveTowardsAngle(targetRotY, frogData.rotY, Time.deltaTime * variables.rotationSpeed);
					}

					if (transform.eulerAngles.z != targetRotY) {

						transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0f, 0f, targetRotY), Time.deltaTime * variables.rotationSpeed * game.frogRotationSpeedToRotationCorrectionSpeed);
					}
				}

				if (variables.size != transform.localScale.x) {

					// Scale eases toward variables.size. Only the local frog reports its
					// normalized size to game during the change.
					transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(variables.size, variables.size, 1f), Time.deltaTime);

					if (frogData.playerId == Game.instance.player.id) {

						game.SetCurrentFrogSizeNormalized(variables.sizeNormalized);
					}
				}
			}
			else {

				// The off-screen path applies rotation and scale directly, without the on-screen
				// lerps.
				transform.position = Vector2.MoveTowards(transform.position, new Vector2(frogData.jumpPosX, frogData.jumpPosY), Time.deltaTime * variables.movementSpeed);

				if (transform.position.x != frogData.jumpPosX || transform.position.y != frogData.jumpPosY) {

					frogData.collectionState = (byte)NetworkedCollectionState.idle;

					if (correctY == 0f) {

						Vector3 tempLookAtPos = new Vector2(frogData.jumpPosX, frogData.jumpPosY);
						var tempLookAtDir = tempLookAtPos - transform.position;
						tempLookAtDir.z = 0;
						tempLookAtDir.Normalize();
						correctY = (Mathf.Atan2(tempLookAtDir.y, tempLookAtDir.x) * Mathf.Rad2Deg) - 90;
					}

					transform.eulerAngles = new Vector3(0f, 0f, correctY);
					transform.position = Vector2.MoveTowards(transform.position, new Vector2(frogData.jumpPosX, frogData.jumpPosY), Time.deltaTime * variables.movementSpeed);
				}
				else {
					correctY = 0f;
					if (transform.eulerAngles.z != frogData.rotY) {

						transform.eulerAngles = new Vector3(0f, 0f, Mathf.MoveTowardsAngle(transform.eulerAngles.z, frogData.rotY, Time.deltaTime * variables.rotationSpeed));
					}
				}

				transform.localScale = new Vector3(variables.size, variables.size, 1f);
			}
		}

		private void LateUpdate() {

			if (!timingOut) {

				// Loop volume changes by at most 5 per second toward loopVolume, so rotation sound
				// fades instead of cutting.
				loopAudioSource.volume = Mathf.MoveTowards(loopAudioSource.volume, loopVolume, Time.deltaTime * 5);

				if (mapIcon != null)
					mapIcon.transform.position = transform.position;

				if (nameplate != null) {

					// The nameplate sits above the frog by its current x scale plus 12 units.
					nameplate.transform.position = new Vector3(transform.position.x, transform.position.y + (transform.localScale.x + 12f), 0f);
				}

				//visible to camera
				if (IsVisible()) {

					// The jump pipeline runs only on screen. Off screen, jumpProgress and the
					// animation state stay as last set, and the audio is stopped.
					oneShotAudioSource.enabled = loopAudioSource.enabled = true;

					if (!loopAudioSource.isPlaying)
						loopAudioSource.Play();

					calculateJumpProgress();
					animate();
					setJumping();
				}
				else {

					oneShotAudioSource.enabled = loopAudioSource.enabled = false;
					loopAudioSource.Stop();
					loopVolume = 0f;
				}
			}
			else {

				oneShotAudioSource.enabled = loopAudioSource.enabled = false;
				loopAudioSource.Stop();
				loopVolume = 0f;
			}
		}

		/// <summary>
		/// True if at least one renderer in visibleSprites is currently seen by some camera. An
		/// empty list gives false.
		/// </summary>
		public bool IsVisible() {

			return visibleSprites.Any(x => x.isVisible);
		}

		public void calculateJumpProgress() {

			//has the jump location changed ?
			if (oldJumpPos.x != frogData.jumpPosX || oldJumpPos.y != frogData.jumpPosY) {

				// A new jump target restarts progress and captures the distance from the current
				// position as the full length of the jump.
				oldJumpPos.x = frogData.jumpPosX;
				oldJumpPos.y = frogData.jumpPosY;

				jumpProgress = 0f;
				jumpDistance = Vector2.Distance(transform.position, oldJumpPos);
			}

			//calculate jump progress
			if (jumpDistance > 0f) {

				// Progress is the covered share of that length; for example, a distance of 10 with
				// 4 left gives 0.6. A zero distance gives 0.
				jumpProgress = 1f - (Vector2.Distance(transform.position, oldJumpPos) / jumpDistance);
			}
			else {

				jumpProgress = 0f;
			}

			// At 0.95 or more, progress is forced back to 0. This ends the jump, and animate's
			// landing state then plays the land sound and returns to idle.
			if (jumpProgress >= 0.95f) {
				jumpProgress = 0;
			}
		}

		public void PlayOneShot(AudioClip clip) {

			// Nothing plays while the source is disabled, that is off screen or during timeout.
			// Each sound gets a random pitch from game.frogOneShotPitch.
			if (oneShotAudioSource.enabled) {

				oneShotAudioSource.pitch = game.frogOneShotPitch.Random();
				oneShotAudioSource.PlayOneShot(clip);
			}
		}

		/// <summary>
		/// A state machine, idle → takeOff → midAir → landing → idle, driven by jumpProgress. It
		/// does nothing until the body asset has loaded. Animation indices in use: 0 idle loop, 1
		/// take-off, 3 mid-air loop, 2 landing, driven frame by frame, and 4 and 5 for turning.
		/// </summary>
		public void animate() {
		
			if (animationAssetLoaded) {

				switch (jumpAnimationState) {

					//idle / moving
					case JumpAnimationState.idle: {

						//jump
						if (jumpProgress > 0f) {

							PlayOneShot(game.frogJumpClip);

							frogAnimator.spriteSheetAnimator.Play(1, variables.movementSpeed * game.frogMovementSpeedToTakeOffAnimationSpeed);
							jumpAnimationState = JumpAnimationState.takeOff;
						}
						else {

							//rotating or idle?
							var rotationDelta = Mathf.DeltaAngle(transform.eulerAngles.z, oldRotY);
							oldRotY = transform.eulerAngles.z;

							if (rotationDelta > 0.1f) {

								// The turning loop sound is full volume for the local frog and
								// half volume for others.
								loopVolume = frogData.playerId == Game.instance.player.id ? 1f : 0.5f;

								if (frogAnimator.spriteSheetAnimator.GetCurrentAnimationIndex() != 5) {
									frogAnimator.spriteSheetAnimator.Loop(5, variables.rotationAnimationSpeed);
								}
								else {
									frogAnimator.spriteSheetAnimator.Resume();
									frogAnimator.spriteSheetAnimator.SetSpeed(variables.rotationAnimationSpeed);
								}
							}
							else if (rotationDelta < -0.1f) {

								loopVolume = frogData.playerId == Game.instance.player.id ? 1f : 0.5f;

								if (frogAnimator.spriteSheetAnimator.GetCurrentAnimationIndex() != 4) {
									frogAnimator.spriteSheetAnimator.Loop(4, variables.rotationAnimationSpeed);
								}
								else {
									frogAnimator.spriteSheetAnimator.Resume();
									frogAnimator.spriteSheetAnimator.SetSpeed(variables.rotationAnimationSpeed);
								}
							}
							else {

								//not rotating any more, stop any rotation animation that may be in progress
								if (frogAnimator.spriteSheetAnimator.GetCurrentAnimationIndex() == 4 || frogAnimator.spriteSheetAnimator.GetCurrentAnimationIndex() == 5) {

									loopVolume = 0f;
									frogAnimator.spriteSheetAnimator.Stop();
								}
								else {

									loopVolume = 0f;
									// The idle loop speed scales with frog size.
									frogAnimator.spriteSheetAnimator.Loop(0, variables.size * game.frogSizeToIdleAnimationSpeed);
								}
							}
						}

						break;
					}
					//take off animation
					case JumpAnimationState.takeOff: {

						//jump cancelled
						if (jumpProgress <= 0f) {

							jumpAnimationState = JumpAnimationState.idle;
						}
						else {

							//should we switch ?
							if (!frogAnimator.spriteSheetAnimator.IsAnimating()) {

								frogAnimator.spriteSheetAnimator.Loop(3, variables.movementSpeed * game.frogMovementSpeedToMidAirAnimationSpeed);
								jumpAnimationState = JumpAnimationState.midAir;
							}
							else if (jumpProgress >= game.frogTakeOffToLandingSwitch || jumpProgress <= 0f) {

								landingFrameOffset = frogAnimator.spriteSheetAnimator.GetAnimation(2).sprites.Length - frogAnimator.spriteSheetAnimator.GetCurrentFrame();
								jumpAnimationState = JumpAnimationState.landing;
							}
						}

						break;
					}
					//mid air animation
					case JumpAnimationState.midAir: {

						//jump cancelled
						if (jumpProgress <= 0f) {

							jumpAnimationState = JumpAnimationState.idle;
						}
						else {

							//should we switch landing ?
							if (jumpProgress >= game.frogTakeOffToLandingSwitch) {

								// Landing entered from mid-air starts from frame 0 of the landing
								// clip.
								landingFrameOffset = 0;
								jumpAnimationState = JumpAnimationState.landing;
							}
						}

						break;
					}
					//landing animation
					case JumpAnimationState.landing: {

						//still landing
						if (jumpProgress > 0f) {

							frogAnimator.spriteSheetAnimator.Stop();
							frogAnimator.spriteSheetAnimator.SetAnimation(2);
							// The frame is offset + round((p − s) / (1 − s) × (len − 1 − offset)).
							// For example, with s = 0.6, len = 10, offset 0 and p = 0.7, this
							// gives 0.25 × 9 = 2.25, so frame 2. Because progress resets at 0.95,
							// the last frame of the clip may not be reached.
							frogAnimator.spriteSheetAnimator.SetFrame(landingFrameOffset + Mathf.RoundToInt(((jumpProgress - game.frogTakeOffToLandingSwitch) / (1f - game.frogTakeOffToLandingSwitch)) * ((frogAnimator.spriteSheetAnimator.GetAnimation(2).sprites.Length - 1) - landingFrameOffset)));
						}
						else {

							frogAnimator.spriteSheetAnimator.Loop(0, variables.size * game.frogSizeToIdleAnimationSpeed);

							PlayOneShot(game.frogLandClip);
							jumpAnimationState = JumpAnimationState.idle;
						}

						break;
					}
				}
			}
		}

		public void setJumping() {

			//Set the body/shadow scale
			body.localScale = Vector3.one * getBodySizeByJump();
			// Both scales follow a triangle that peaks at progress 0.5. The body goes 1 →
			// frogJumpBodyMaxSize → 1, so with a max of 1.5 it is 1.25 at both 0.25 and 0.75. The
			// shadow goes 0 → max → 0, so it has zero scale when no jump is in progress.
			shadow.localScale = Vector3.one * getShadowSizeByJump();
		}

		private float getBodySizeByJump() {

			if (jumpProgress <= 0.5f) {
				return 1f + ((game.frogJumpBodyMaxSize - 1f) * (jumpProgress / 0.5f));
			}
			else {
				return 1f + ((game.frogJumpBodyMaxSize - 1f) * (1f - jumpProgress) * 2f);
			}
		}

		private float getShadowSizeByJump() {

			if (jumpProgress <= 0.5f) {
				return game.frogJumpShadowMaxSize * (jumpProgress / 0.5f);
			}
			else {
				return game.frogJumpShadowMaxSize * (1f - jumpProgress) * 2f;
			}
		}

		/// <summary>
		/// This must run after frogData is filled in for a new or reused creature. Every per-life
		/// field is reset here because pooled instances keep their old values.
		/// </summary>
		public void OnSpawn() {
		
			// Starting the idle timer at spawn gives a new frog the full timeout before its first
			// warning.
			lastJumpTime = Time.realtimeSinceStartup;
			lastInputFirstWarning = lastInputSecondWarning = lastInputThirdWarning = false;

			fadeInAlpha = 0f;
			correctY = 0f;
			points = 0f;
			multiplier = 1f;
			timingOut = false;
			animationAssetLoaded = false;
			lastMousePos = Vector3.zero;
			friend = false;
			revenge = false;
			collectionRotY = 0f;
			oldCollectionPos = Vector2.zero;
			timeoutAlpha = 1f;
			jumpProgress = 0f;
			jumpDistance = 0f;
			oldJumpPos = Vector2.zero;
			landingFrameOffset = 0;
			jumpAnimationState = JumpAnimationState.idle;
			oldFlies = 0;

			// Rotation, oldRotY and targetRotY all start at the networked angle, so no turn is
			// animated on spawn.
			transform.position = new Vector3(frogData.currentPosX, frogData.currentPosY);
			transform.eulerAngles = new Vector3(0f, 0f, frogData.rotY);
			oldRotY = frogData.rotY;
			targetRotY = frogData.rotY;

			//get map icon. or fetch one if needed.
			if (mapIcon == null) {

				// The map icon and nameplate are created once per Frog instance and then
				// reactivated on later lives taken from the pool.
				GameObject m = Instantiate(game.mapIconPrefab);
				mapIcon = m.GetComponent<MapIcon>();
			}
			else {

				mapIcon.gameObject.SetActive(true);
			}

			//get nameplate. or fetch one if needed.
			if (nameplate == null) {

				GameObject n = Instantiate(game.nameplatePrefab);
				n.transform.SetParent(UIManager.instance.worldCanvas);
				n.transform.localScale = Vector3.one;
				nameplate = n.GetComponent<Nameplate>();
			}
			else {

				nameplate.gameObject.SetActive(true);
			}

			//set name and nameplate position
			nameplate.transform.position = transform.position;
			nameplate.text.text = frogData.name;
			nameplate.text.color = Color.white;

			//update fly count
			OnFliesChange();

			//clear namefetched variables
			if (frogAnimator != null) {

				// The previous life's body animator is removed from visibleSprites and destroyed
				// before a new body loads. animationAssetLoaded stays false until the callback, so
				// animate waits.
				visibleSprites.Remove(frogAnimator.spriteRenderer);

				Destroy(frogAnimator.gameObject);
				frogAnimator = null;
			}

			// An asset index past the end of game.frogAssetNames falls back to index 0.
			int frogAssetIndex = frogData.assetName;
			if (frogAssetIndex > game.frogAssetNames.Count - 1) {

				frogAssetIndex = 0;
			}

			// The load is asynchronous. The callback places the body under body, adds its renderer
			// to visibleSprites and sets alpha: opaque for the local frog, transparent for others
			// so Update's fade-in, reset to 0 above, applies. If the load fails, only an error is
			// logged and the frog stays without a body animator.
			game.LoadAssetFromBundle<Object>("frogs", game.frogAssetNames[frogAssetIndex], (o) => {

				GameObject f = (GameObject) Instantiate(o);
				f.transform.SetParent(body);

				f.transform.localPosition = new Vector3(0, -2f, 0);
				f.transform.localScale = Vector3.one;
				f.transform.localEulerAngles = Vector3.zero;

				frogAnimator = f.GetComponent<FrogAnimator>();
				frogAnimator.spriteSheetAnimator.cullOffScreen = true;

				frogAnimator.spriteRenderer.sortingLayerName = "frogs";
				visibleSprites.Add(frogAnimator.spriteRenderer);
				
				if (frogData.playerId == Game.instance.player.id) {

					foreach (SpriteRenderer s in visibleSprites) {
						s.color = new Color(s.color.r, s.color.g, s.color.b, 1f);
					}
					nameplate.text.color = new Color(nameplate.text.color.r, nameplate.text.color.g, nameplate.text.color.b, 1f);
				}
				else {

					foreach (SpriteRenderer s in visibleSprites) {
						s.color = new Color(s.color.r, s.color.g, s.color.b, 0f);
					}
					nameplate.text.color = new Color(nameplate.text.color.r, nameplate.text.color.g, nameplate.text.color.b, 0f);
				}

				animationAssetLoaded = true;

			}, null, (err => {

				Debug.LogError("Could not load the animation asset for the frog '" + frogData.name + "' and asset name '" + game.frogAssetNames[frogAssetIndex] + "'");
			}));

			// Uses the size that OnFliesChange just computed from the fly count.
			transform.localScale = new Vector3(variables.size, variables.size, 1f);

			//setup controlling frogs
			if (frogData.playerId == Game.instance.player.id) {

				oneShotAudioSource.volume = 1f;
				oldFlies = frogData.flies;
				ui.displayFrogNames = true;
				ui.FullPageLoader_Close();
				ui.Lobby_Close();
				ui.Preparation_Close();
				ui.LiveRanking_OpenOnLoad();
				ui.Score_Open();
				ui.Multiplier_Open();
				ui.worldCanvas.gameObject.SetActive(true);

				game.mapCameraEnable();
				game.mainCamera.targetFrog = this;
				game.SetCurrentFrogSizeNormalized(variables.sizeNormalized);
			}
			else {

				oneShotAudioSource.volume = 0.5f;
			}
		}

		public void OnKill() {

			// Kill without a splat; the position arguments are not used when spawnSplat is false.
			OnKill(0f, 0f, false);
		}

		public void OnKill(float posX, float posY, bool spawnSplat = true) {

			mapIcon.gameObject.SetActive(false);
			nameplate.gameObject.SetActive(false);

			if (spawnSplat) {

				// The splat gets a random rotation, a scale of size × 10 and the death colour from
				// frogAnimator, which is set only once the body asset's callback has run.
				GameObject s = Instantiate(game.frogDeathPrefab, new Vector3(posX, posY, 0f), Quaternion.Euler(0, 0, Random.Range(0f, 359f)));
				s.transform.localScale = Vector3.one * variables.size * 10;
				s.GetComponent<SpriteRenderer>().color = frogAnimator.deathColor;
			}

			// For example, with a max distance of 50, a kill 20 units away shakes with 0.6 times
			// the curve value for this frog's normalized size. Kills farther away than the max do
			// not shake.
			float distanceToCamera = Vector3.Distance(game.mainCameraRoot.transform.position, transform.position);
			if (distanceToCamera <= game.frogCameraShakeMaxDistance) {

				// Shake fades with distance, to nothing at the max distance, and grows with the dead
				// creature's size. A kill exactly at the camera position shakes most.
				float shakeAmount = (1f - distanceToCamera / game.frogCameraShakeMaxDistance) * game.frogCameraShake.GetValue(variables.sizeNormalized);
				if (shakeAmount > 0f) {
					game.mainCamera.Shake(shakeAmount);
				}
			}

			if (frogData.playerId == Game.instance.player.id) {
				ui.displayFrogNames = false;
				ui.LiveRanking_Close();
				ui.Score_Close();
				ui.Multiplier_Close();
				game.mapCameraDisable();
				game.mainCamera.targetFrog = null;
			}

			// The frog is removed from all three lookups, keyed by frog id and player id, before
			// it returns to the pool, and the displayed frog count is updated afterwards.
			game.frogCollection.Remove(frogId);
			game.frogIdToPlayerId.Remove(frogId);
			game.playerIdToFrogId.Remove(frogData.playerId);

			gameObject.SetActive(false);
			game.frogPool.Add(this);

			game.SetFrogCount(game.frogCollection.Count);
		}

		public void OnTimeOut() {
			
			// Unlike OnKill, the frog stays active and Update fades it out before pooling it. No
			// splat or camera shake is produced, and the local player's UI is not closed here.
			mapIcon.gameObject.SetActive(false);
			nameplate.gameObject.SetActive(false);
			timeoutAlpha = 1f;
			timingOut = true;

			game.frogCollection.Remove(frogId);
			game.frogIdToPlayerId.Remove(frogId);
			game.playerIdToFrogId.Remove(frogData.playerId);

			game.SetFrogCount(game.frogCollection.Count);
		}

		public void updateFrogContexts() {

			// Called every frame for the local frog. Each frog's map icon is coloured by the local
			// size minus its size: at or above frogSizeSmallerThreshold it uses the smaller
			// colour, otherwise the bigger colour. The local frog's own icon is then overridden
			// with the owner star.
			foreach (KeyValuePair<int, Frog> f in game.frogCollection) {

				float sizeDifference = variables.size - f.Value.variables.size;
				if (sizeDifference >= game.frogSizeSmallerThreshold) {

					f.Value.mapIcon.mapIcon.color = new Color(game.contextColorSmaller.r, game.contextColorSmaller.g, game.contextColorSmaller.b, 0.9f);
					f.Value.mapIcon.mapIcon.sprite = game.mapIconCircle;
				}
				else {

					f.Value.mapIcon.mapIcon.color = new Color(game.contextColorBigger.r, game.contextColorBigger.g, game.contextColorBigger.b, 0.9f);
					f.Value.mapIcon.mapIcon.sprite = game.mapIconCircle;
				}
			}

			if (mapIcon != null) {

				mapIcon.mapIcon.color = new Color(game.contextColorOwner.r, game.contextColorOwner.g, game.contextColorOwner.b, 0.9f);
				mapIcon.mapIcon.sprite = game.mapIconStar;
				mapIcon.mapIcon.sortingOrder = 1000;
			}
		}

		public void OnFliesChange() {

			// Size is frogSize.min + flies × frogFliesToSizeMult, clamped to frogSize; for
			// example, with min 10, a multiplier of 0.5 and 20 flies, it is 20 before clamping.
			// mapIcon is used without a check below, which relies on OnSpawn creating it before
			// its own call here.
			variables.Update(game.frogSize.Clamp(game.frogSize.min + (frogData.flies * game.frogFliesToSizeMult)), false);

			if (frogData.playerId == Game.instance.player.id) {

				if (frogData.flies != oldFlies) {

					// For the local frog, a change in fly count plays the special clip when the UI
					// combo counter reports true, otherwise the normal collect clip.
					if (ui.FlyCollectionComboIncrement()) {

						PlayOneShot(game.frogSpecialClip);
					}
					else {

						PlayOneShot(game.frogCollectClip);
					}
				}
				oldFlies = frogData.flies;
			}
			
			// Larger frogs get a higher sorting order, so they draw above smaller ones.
			int sortOrder = Mathf.RoundToInt(variables.size);
			foreach (SpriteRenderer v in visibleSprites) {
				v.sortingOrder = sortOrder;
			}

			if (frogData.playerId == Game.instance.player.id) {

				// The local icon sorts above every other, at max size + 1. Other icons are
				// reversed, so smaller frogs' icons sit above bigger ones. Friend or revenge icons
				// get +100, and the outer ring sits one step below its icon.
				mapIcon.mapIcon.sortingOrder = Mathf.RoundToInt(game.frogSize.max + 1);
			}
			else {

				int order = Mathf.RoundToInt(game.frogSize.max - variables.size);
				if (revenge || friend) {

					order += 100;
				}

				mapIcon.mapIcon.sortingOrder = order;
				mapIcon.outerIcon.sortingOrder = order - 1;
			}

			mapIcon.transform.localScale = Vector3.one * game.frogMapIconSize.GetValue(variables.sizeNormalized);
			// The outer icon's scale reads its curve at 1 − normalized size, so it grows as the
			// frog gets smaller.
			mapIcon.outerIcon.transform.localScale = Vector3.one * game.frogRevengeIconSize.GetValue(1f - variables.sizeNormalized);
		}

		public void OnEmoticon(byte type) {

			GameObject e = Instantiate(ui.emoticon);
			e.transform.SetParent(ui.worldCanvas);
			e.transform.localScale = Vector3.one * 0.6f;

			Emoticon em = e.GetComponent<Emoticon>();
			em.follow = transform;
			// type indexes both UI tables, and the new emoticon follows this frog's transform.
			em.emoticon.sprite = ui.emoticonSprites[type];
			em.text.text = ui.emoticonTexts[type];
		}

		public void OnPointsUpdated(int points, float multiplier) {

			// A floating message appears only for increases in points or multiplier. A multiplier
			// increase also restarts the multiplier display's lifetime.
			float pointChange = points - this.points;
			if (pointChange > 0f) {

				ui.Score_AddFloatingMessage("+" + pointChange);
			}
			this.points = points;

			pointChange = multiplier - this.multiplier;
			if (pointChange > 0f) {

				ui.Multiplier_AddFloatingMessage(pointChange);
				ui.Multiplier_ResetLifetime();
			}
			this.multiplier = multiplier;
		}
	}
}
