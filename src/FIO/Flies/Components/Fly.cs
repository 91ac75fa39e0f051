/*
 * Drives one pooled fly sprite on the client. SetColor sets the colour and the alpha to fade in
 * to, and OnSpawn resets state, places the fly from its FlyData and scales it. Update then fades
 * the fly in and either pins it to the tongue tip of the frog in flyData.targetFrogId or eases it
 * back to its start position. OnKill removes the fly from game.flyCollection and returns it to
 * game.flyPool at once. OnTimeOut only removes it from the collection and leaves Update to fade it
 * out before pooling it.
 */
using UnityEngine;
using FIO.Helpers;
using FIO.Utilities.Components;

namespace FIO.Flies.Components
{
	public class Fly : MonoBehaviour
	{
		public SpriteSheetAnimator spriteSheetAnimator;
        public SpriteRenderer sprite;
        /// <summary>
        /// Update reads startPosX, startPosY and targetFrogId on every frame, and OnSpawn reads the
        /// start position.
        /// </summary>
        public FIO.Server.Helpers.FlyData flyData = new FIO.Server.Helpers.FlyData();
        public int flyId;
        public bool visible;

        private FIO.Commons.Components.Game game;
        private bool timingOut = false;
        private float timeoutAlpha = 1f;
        private float fadeInAlpha = 0f;
        private float targetAlpha = 0f;
        private Vector2 startPosition = Vector2.zero;

        private void Awake()
        {
			game = FIO.Commons.Components.Game.instance;
        }       

        void Update()
        {
            // The animation runs only while the renderer is visible. The same flag lets off-screen
            // flies skip their fades and lerps.
            visible = sprite.isVisible;
            spriteSheetAnimator.enabled = visible;

            if (timingOut)
            {
                if (visible)
                {
                    // Alpha drops by one per second, so a full fade takes about a second before
                    // the fly is deactivated and added back to the pool.
                    if (timeoutAlpha > 0.01f)
                    {
                        timeoutAlpha -= Time.deltaTime;
                        timeoutAlpha = Mathf.Clamp(timeoutAlpha, 0f, 1f);

                        Color c = sprite.color;
                        c.a = timeoutAlpha;
                        sprite.color = c;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                        game.flyPool.Add(this);
                    }
                }
                else
                {
                    // Off screen the fade would not be seen, so the fly is hidden and pooled in
                    // this same frame.
                    timeoutAlpha = 0f;

                    Color c = sprite.color;
                    c.a = timeoutAlpha;
                    sprite.color = c;

                    gameObject.SetActive(false);
                    game.flyPool.Add(this);
                }
            }
            else
            {
                // Fades in at two units per second, so going from 0 to a target of 1 takes about
                // half a second. Off screen it jumps straight to targetAlpha.
                if (fadeInAlpha < targetAlpha)
                {
                    if (visible)
                    {
                        fadeInAlpha += Time.deltaTime * 2f;
                        fadeInAlpha = Mathf.Clamp(fadeInAlpha, 0f, 1f);

                        Color c = sprite.color;
                        c.a = fadeInAlpha;
                        sprite.color = c;
                    }
                    else
                    {
                        fadeInAlpha = targetAlpha;

                        Color c = sprite.color;
                        c.a = fadeInAlpha;
                        sprite.color = c;                        
                    }
                }

                // A fly whose target frog is still in game.frogCollection follows that frog's
                // tongue tip. A targetFrogId of 0 skips this branch.
                if (flyData.targetFrogId != 0 && game.frogCollection.ContainsKey(flyData.targetFrogId))
                {
                    transform.position = game.frogCollection[flyData.targetFrogId].tongueTip.position;
                }
                else if (transform.position.x != flyData.startPosX || transform.position.y != flyData.startPosY)
                {
                    startPosition.x = flyData.startPosX;
                    startPosition.y = flyData.startPosY;

                    if (visible)
                    {                        
                        // Each frame the fly covers a fraction deltaTime × flyMoveCorrectionSpeed
                        // of the remaining gap, so it slows as it nears the start point. Off
                        // screen it snaps there.
                        transform.position = Vector2.Lerp(transform.position, startPosition, Time.deltaTime * game.flyMoveCorrectionSpeed);
                    }
                    else
                    {
                        transform.position = startPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the requested alpha as the fade-in target and applies the colour with alpha 0, so
        /// Update fades it in from nothing.
        /// </summary>
        public void SetColor(Color color)
        {
            targetAlpha = color.a;
            fadeInAlpha = 0;
            color.a = 0;
            sprite.color = color;
        }

		/// <summary>
		/// Resets the fade state but not targetAlpha, so the last SetColor still decides how opaque
		/// the fly becomes.
		/// </summary>
		public void OnSpawn()
		{
            timingOut = false;
            timeoutAlpha = 1f;
            fadeInAlpha = 0;

            transform.position = new Vector3(flyData.startPosX, flyData.startPosY, 0);
            // Scale comes from game.flySize at the current normalized frog size, through
            // MinMax.GetValue.
            transform.localScale = Vector3.one * game.flySize.GetValue(game.currentFrogSizeNormalized);
        }

        public void OnKill()
        {
            game.flyCollection.Remove(flyId);
            gameObject.SetActive(false);
            game.flyPool.Add(this);
        }

        /// <summary>
        /// The object stays active here. Update sees timingOut, fades the fly out and then pools
        /// it.
        /// </summary>
        public void OnTimeOut()
        {
            timingOut = true;
            timeoutAlpha = 1f;
            game.flyCollection.Remove(flyId);
        }
    }
}
