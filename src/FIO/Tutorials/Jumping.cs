/*
 * Basic jump tutorial. The frog is sized from its fly count and faced along +x, its animation
 * starts after 1 s, and after 5 more seconds a tap to x 60 is shown and the jump is made.
 */
using UnityEngine;
using System.Collections;

using FIO.Commons.Components;
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Flies.Components;

namespace FIO.Tutorials
{
    public class Jumping : MonoBehaviour
    {
        public Game game;
        public MainCamera cam;
        public Frog frog;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            cam.mousePositionDisabled = true;

            frog.variables.game = game;
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            frog.frogData.rotY = -90;

            yield return new WaitForSeconds(1f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(60, 0, 0);
            frog.frogData.jumpPosX = 60;

            yield return null;
        }
    }
}
