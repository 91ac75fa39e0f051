/*
 * Follows the target frog with a smoothed camera, draws a tap marker where the player aims a jump,
 * scrolls a smoke texture for parallax and adds a decaying random shake. Each LateUpdate eases the
 * root toward the frog and the orthographic size toward the frog's camera size. It then moves the
 * tap icon through its states: pulsing while pressed, growing and fading after release, hidden
 * otherwise. Last, it offsets the camera's local position for shake. Start relies on Game.instance
 * already being set.
 */
using UnityEngine;
using FIO.Frogs.Components;
using FIO.Commons.Components;

namespace FIO.Camera.Components {
	public class MainCamera : MonoBehaviour {
		public UnityEngine.Camera cam;
		public Transform root;

		// Shaking

		public float shakeDirChangeTime = .06f;
		/// <summary>
		/// Shake amount drained per second; an amount of 3 with dissipation 1 lasts 3 seconds.
		/// </summary>
		public float shakeAmountDissipation = 1;
		public float shakeMoveSpeed = 250;

		/// <summary>
		/// Set by Shake; shaking runs while this is above zero.
		/// </summary>
		private float shakeAmount;

		private Vector3 shakeDir;

		private float shakeNextDirChange;

		// Move towards

		public Frog targetFrog;
		public float defaultSize = 100;
		public float moveLerpSpeed = 10;
		public float sizeLerpSpeed = 10;

		public float tapIconAlpha = .5f;
		/// <summary>
		/// Multiplied by the orthographic size, so 1 at size 100 gives scale 100 and the icon keeps
		/// its share of the screen while zooming.
		/// </summary>
		public float tapIconSize = 1;

		public float tapIconPulseDirChangeInterval = .5f;

		public float tapIconPulseSize = .2f;

		public float tapIconPulseSpeed = .5f;
		private int tapIconPulseDir = -1;

		/// <summary>
		/// Also scaled by orthographic size; after release the icon expands toward this multiple
		/// while fading.
		/// </summary>
		public float tapIconGrowSize = 3;
		public float tapIconGrowSpeed = 2;
        

		// Other

		public float smokeParralaxAmount = 1;

		public SpriteRenderer smokeEffect;

		/// <summary>
		/// Last size reached while following a frog; with no target the camera eases toward this
		/// plus defaultSize, e.g. 40 + 100 = 140.
		/// </summary>
		private float orthoSizeReset = 100;

		public Vector2 smokeNaturalMovement;

		private Vector3 oldPos = Vector3.zero;

		private Game game;

		public GameObject tapIconPrefab;
		private SpriteRenderer tapIcon;
		private bool tapIconPulsing;
		private bool tapIconGrowing;
		private float tapIconToggleNext;
        /// <summary>
        /// When set, tapIconPos is not read from the mouse, and the value it already holds is
        /// clamped and used instead.
        /// </summary>
        public bool mousePositionDisabled;
        /// <summary>
        /// Acts as a release for a single frame, because the release branch clears it.
        /// </summary>
        public bool mouseButtonUpOverride;
        public bool mouseButtonOverride;
        public Vector3 tapIconPos;

		/// <summary>
		/// Replaces any running shake rather than adding to it.
		/// </summary>
		public void Shake (float amount) {
			this.shakeAmount = amount;
		}

		void Start () {
			game = Game.instance;
			// The icon is created once and reused for the life of this camera.
			var tapGo = Instantiate(tapIconPrefab);
			tapIcon = tapGo.GetComponent<SpriteRenderer>();
			tapIcon.transform.localScale = Vector3.one * tapIconSize;
		}
		
		void LateUpdate () {
			// Camera movement since last frame, cut to 2D so z is dropped, plus a constant drift;
			// scaled by deltaTime and the parallax amount, it shifts the smoke texture.
			Vector2 diff = transform.position - oldPos;
			diff += smokeNaturalMovement;
			oldPos = transform.position;
			smokeEffect.material.mainTextureOffset += diff * Time.deltaTime * smokeParralaxAmount;

			var tapIconSizeVal = tapIconSize * this.cam.orthographicSize;
			var tapIconGrowSizeVal = tapIconGrowSize * this.cam.orthographicSize;

			if (targetFrog) {
				targetFrog.variables.cameraSize = game.frogCameraSize.GetValue(targetFrog.variables.sizeNormalized);
				// Each frame covers deltaTime * sizeLerpSpeed of the remaining gap, e.g. 0.016 *
				// 10 = 16%; the result is also saved as orthoSizeReset.
				this.cam.orthographicSize = this.orthoSizeReset = Mathf.Lerp(this.cam.orthographicSize, targetFrog.variables.cameraSize, Time.deltaTime * this.sizeLerpSpeed);
				root.position = Vector3.Lerp(root.position, targetFrog.transform.position, Time.deltaTime * moveLerpSpeed);

				if (targetFrog.mouseButton() || mouseButtonOverride) {
					// A press that starts while the released icon is still expanding snaps it back
					// to base size.
					if (this.tapIconGrowing) {
						this.tapIcon.transform.localScale = Vector3.one * tapIconSizeVal;
					}

					this.tapIcon.color = new Color(this.tapIcon.color.r, this.tapIcon.color.g, this.tapIcon.color.b, this.tapIconAlpha);

                    if (!mousePositionDisabled){
					    this.tapIconPos = cam.ScreenToWorldPoint(Input.mousePosition);
                    }

					// Keeps the marker within jump range: frog at the origin, tap at (2,0,0) and
					// min 5 place it at (5,0,0); a tap beyond max is pulled in along the same
					// direction.
					var dist = Vector3.Distance(this.tapIconPos, targetFrog.transform.position);
					if (dist < targetFrog.variables.jumpDistance.min) {
						this.tapIconPos = targetFrog.transform.position +
							(this.tapIconPos - targetFrog.transform.position).normalized * targetFrog.variables.jumpDistance.min;
					} else if (dist > targetFrog.variables.jumpDistance.max) {
						this.tapIconPos = targetFrog.transform.position +
							(this.tapIconPos - targetFrog.transform.position).normalized * targetFrog.variables.jumpDistance.max;
					}

			        this.tapIcon.transform.position = this.tapIconPos;

			        this.tapIconGrowing = false;
			        this.tapIconPulsing = true;
                    
				} else if (targetFrog.mouseButtonUp() || mouseButtonUpOverride) {
				    mouseButtonUpOverride = false;
					this.tapIcon.color = new Color(this.tapIcon.color.r, this.tapIcon.color.g, this.tapIcon.color.b, this.tapIconAlpha);

                    if (!mousePositionDisabled){
					    this.tapIconPos = cam.ScreenToWorldPoint(Input.mousePosition);
                    }

					var dist = Vector3.Distance(this.tapIconPos, targetFrog.transform.position);
					if (dist < targetFrog.variables.jumpDistance.min) {
						this.tapIconPos = targetFrog.transform.position +
							(this.tapIconPos - targetFrog.transform.position).normalized * targetFrog.variables.jumpDistance.min;
					} else if (dist > targetFrog.variables.jumpDistance.max) {
						this.tapIconPos = targetFrog.transform.position +
							(this.tapIconPos - targetFrog.transform.position).normalized * targetFrog.variables.jumpDistance.max;
					}

			        this.tapIcon.transform.position = this.tapIconPos;

			        this.tapIconGrowing = true;
			        this.tapIconPulsing = false;
				}

				if (tapIconPulsing) {
					// Flips the pulse target between base size plus and minus tapIconPulseSize
					// every interval of real time.
					if (Time.realtimeSinceStartup > tapIconToggleNext) {
						tapIconToggleNext = Time.realtimeSinceStartup + this.tapIconPulseDirChangeInterval;
						if (tapIconPulseDir < 0) {
							tapIconPulseDir = 1;
						} else {
							tapIconPulseDir = -1;
						}
					}
					tapIcon.transform.localScale = Vector3.Lerp(tapIcon.transform.localScale, Vector3.one * tapIconSizeVal + (Vector3.one * tapIconPulseSize * tapIconPulseDir), Time.deltaTime * tapIconPulseSpeed);
				} else if (tapIconGrowing) {
					tapIcon.transform.localScale =  Vector3.Lerp(this.tapIcon.transform.localScale, Vector3.one * tapIconGrowSizeVal,
						Time.deltaTime * this.tapIconGrowSpeed);
					this.tapIcon.color = Color.Lerp(this.tapIcon.color, new Color(this.tapIcon.color.r, this.tapIcon.color.g, this.tapIcon.color.b, 0),
						Time.deltaTime * this.tapIconGrowSpeed);
					// Near-transparent ends growing, which drops the icon into the hidden branch
					// next frame.
					if (this.tapIcon.color.a <= .01f) {
						tapIconGrowing = false;
					}
				} else {
					tapIcon.transform.localScale = Vector3.one * tapIconSizeVal;
					tapIcon.color = new Color(tapIcon.color.r, tapIcon.color.g, tapIcon.color.b, 0);
				}
			} else {
				tapIcon.transform.localScale = Vector3.one * tapIconSizeVal;
				tapIcon.color = new Color(tapIcon.color.r, tapIcon.color.g, tapIcon.color.b, 0);
				// orthoSizeReset is not updated here, so the camera settles at the last followed
				// size plus defaultSize.
				this.cam.orthographicSize = Mathf.Lerp(this.cam.orthographicSize, this.orthoSizeReset + this.defaultSize, Time.deltaTime * this.sizeLerpSpeed);
			}

			if (shakeAmount > 0) {
				// The camera chases a random direction in the unit square times the remaining
				// amount, re-picked every shakeDirChangeTime, so the shake shrinks as the amount
				// decays.
				if (Time.realtimeSinceStartup > shakeNextDirChange) {
					shakeNextDirChange = Time.realtimeSinceStartup + this.shakeDirChangeTime;
					shakeDir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
				}
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, shakeDir * shakeAmount, Time.deltaTime * this.shakeMoveSpeed);
				this.shakeAmount -=  Time.deltaTime * this.shakeAmountDissipation;
			} else {
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, Time.deltaTime * this.shakeMoveSpeed);
			}
		}
	}
}
