/*
 * Tutorial for a missed catch. After the same setup as the other tutorials, the frog jumps to x
 * 59. No collection state is set and nothing moves the fly.
 */
using UnityEngine;
using System.Collections;

using FIO.Commons.Components;
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Flies.Components;

namespace FIO.Tutorials
{
    public class CollectingFail : MonoBehaviour
    {
        public Game game;
        public MainCamera cam;
        public Frog frog;
        public Fly fly;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            fly.SetColor(game.flyColors[3]);

            cam.mousePositionDisabled = true;

            frog.variables.game = game;
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            frog.frogData.rotY = -90;

            yield return new WaitForSeconds(1f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            cam.mouseButtonUpOverride = true;
            // The tap icon and the jump target share the same x, so the shown tap matches the
            // jump.
            cam.tapIconPos = new Vector3(59, 0, 0);
            frog.frogData.jumpPosX = 59;

            yield return null;
        }
    }
}
