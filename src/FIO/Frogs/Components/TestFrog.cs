/*
 * Loops a scripted demo of one frog once ready is set: it moves to x = 60, turns to 90°, moves to
 * x = -60, turns to -90°, then repeats, pausing 0.2 s between steps and switching sprite-sheet
 * animations as it goes. The Start coroutine only sets targets and the move and rotate flags.
 * Update performs the motion at the game's maximum movement and rotation speeds, and scales the
 * frog by how far through the current move it is.
 */
using UnityEngine;
using System.Collections;
using FIO.Commons.Components;
using FIO.Camera.Components;

namespace FIO.Frogs.Components
{

	/**
		*  TestFrog is attached to an instance of the FrogTest scene.
	**/
	public class TestFrog : MonoBehaviour
	{

		public FrogAnimator animator;
		public Transform body;
		public Game game;
		public MainCamera mainCamera;

		private bool move = false;
		private bool rotate = false;

		private float targetRot = 0f;
		private float targetScale = 0f;

		private Vector3 targetPos;

		public bool ready = false;

		private bool oldMove = false;
		private Vector3 oldJumpPos;
		private float jumpProgress = 0f;
		private float jumpDistance = 0f;

		private void Awake()
		{
			// Setting targetPos here makes the first calculateJumpProgress see a new target, so it
			// records the distance from the spawn position.
			targetPos = new Vector3(60f, transform.position.y, 0f);
		}

		private IEnumerator Start()
		{
			mainCamera.defaultSize = -50f;

			while (!ready)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.2f);
			targetPos.x = 60f;
			targetScale = game.frogJumpBodyMaxSize;
			move = true;
			animator.spriteSheetAnimator.Play(1, game.frogMovementSpeed.max * game.frogMovementSpeedToTakeOffAnimationSpeed);
			yield return new WaitForSeconds(0.6f);
			targetScale = 1f;
			animator.spriteSheetAnimator.Play(2, game.frogMovementSpeed.max * game.frogMovementSpeedToTakeOffAnimationSpeed * 0.5f);
			// MoveTowards in Update lands exactly on targetPos, so this wait ends once the move
			// finishes.
			while (Vector3.Distance(transform.position, targetPos) > 0.01f)
			{
				yield return null;
			}
			move = false;
			targetRot = 90f;
			yield return new WaitForSeconds(0.2f);
			rotate = true;
			animator.spriteSheetAnimator.Loop(4, game.frogRotationAnimationSpeed.max);
			while (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, targetRot)) > 0.01f)
			{
				yield return null;
			}
			animator.spriteSheetAnimator.Stop();
			rotate = false;

			yield return new WaitForSeconds(0.2f);
			targetPos.x = -60f;
			targetScale = game.frogJumpBodyMaxSize;
			move = true;
			animator.spriteSheetAnimator.Play(1, game.frogMovementSpeed.max * game.frogMovementSpeedToTakeOffAnimationSpeed);
			yield return new WaitForSeconds(0.6f);
			targetScale = 1f;
			animator.spriteSheetAnimator.Play(2, game.frogMovementSpeed.max * game.frogMovementSpeedToTakeOffAnimationSpeed * 0.5f);
			while (Vector3.Distance(transform.position, targetPos) > 0.01f)
			{
				yield return null;
			}
			move = false;
			targetRot = -90f;
			yield return new WaitForSeconds(0.2f);
			rotate = true;
			animator.spriteSheetAnimator.Loop(4, game.frogRotationAnimationSpeed.max);
			while (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, targetRot)) > 0.01f)
			{
				yield return null;
			}
			animator.spriteSheetAnimator.Stop();
			rotate = false;

			// Each cycle starts a fresh coroutine and this one then ends; ready stays true, so the
			// next cycle begins after the 0.2 s wait.
			StartCoroutine(Start());
		}

		private void Update()
		{
			// calculate jump progress for body sizing
			calculateJumpProgress();

			// perform jumping
			setJumping();

			if (move)
			{
				transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * game.frogMovementSpeed.max);
			}
			if (rotate)
			{
				transform.eulerAngles = new Vector3(0f, 0f, Mathf.MoveTowardsAngle(transform.eulerAngles.z, targetRot, Time.deltaTime * game.frogRotationSpeed.max));
			}
		}
		
		public void calculateJumpProgress()
		{
			// A changed target marks a new jump: progress restarts and jumpDistance becomes the 2D
			// distance still to travel.
			if (oldJumpPos != targetPos)
			{
				oldJumpPos = targetPos;
				jumpProgress = 0f;
				jumpDistance = Vector2.Distance(transform.position, oldJumpPos);
			}

			if (jumpDistance > 0f)
			{
				// Fraction of the move travelled; for example, jumpDistance 120 with 30 left gives
				// 0.75.
				jumpProgress = 1f - (Vector2.Distance(transform.position, oldJumpPos) / jumpDistance);
			}
			else
			{
				jumpProgress = 0f;
			}

			// Snapping late progress to 0 returns the body to scale 1; this also covers arrival,
			// where progress reaches 1.
			if (jumpProgress >= 0.95f)
			{
				jumpProgress = 0f;
			}
		}

		// set jumping
		public void setJumping()
		{
			transform.localScale = Vector3.one * getBodySizeByJump();
		}

		// gets body size by jump (for visual effect)
		private float getBodySizeByJump()
		{
			// Scale rises linearly from 1 to frogJumpBodyMaxSize at halfway, then falls back; with
			// a maximum of 1.5, progress 0.25 and 0.75 both give 1.25.
			if (jumpProgress <= 0.5f)
			{
				return 1f + ((game.frogJumpBodyMaxSize - 1f) * (jumpProgress / 0.5f));
			}
			else
			{
				return 1f + ((game.frogJumpBodyMaxSize - 1f) * (1f - jumpProgress) * 2f);
			}
		}

	}

}
