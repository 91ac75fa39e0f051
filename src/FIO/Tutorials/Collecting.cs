/*
 * Tutorial with a single catch. The frog is sized, faced along +x and animated, then jumps to x
 * 40. Its tongue goes out to x 60 and comes back. Start drives these steps through timed frog data
 * changes. Update carries the fly to the tongue tip once moveFly is set. The fly is destroyed 0.2
 * s later.
 */
using UnityEngine;
using System.Collections;

using FIO.Commons.Components;
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Flies.Components;
using FIO.Frogs.Enums;

namespace FIO.Tutorials
{
    public class Collecting : MonoBehaviour
    {
        public Game game;
        public MainCamera cam;
        public Frog frog;
        public Fly fly;
        public Transform tip;

        bool moveFly;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            fly.SetColor(game.flyColors[2]);

            cam.mousePositionDisabled = true;

            frog.variables.game = game;
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            frog.frogData.rotY = -90;

            yield return new WaitForSeconds(1f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(40, 0, 0);
            frog.frogData.jumpPosX = 40;

            yield return new WaitForSeconds(.7f); //wait for jump 40
            frog.frogData.collectionState = (byte)NetworkedCollectionState.collecting;
            frog.frogData.collectionPosX = 60;
            
            yield return new WaitForSeconds(.4f); //wait for collect start 60
            // Set together with the returning state, so the fly rides back with the tongue.
            moveFly = true;
            frog.frogData.collectionState = (byte)NetworkedCollectionState.returning;
            
            yield return new WaitForSeconds(.2f); //wait for fly to reach
            Destroy(fly.gameObject);

            yield return null;
        }

        // Update is called once per frame
        void Update()
        {

            // The null check stops movement once Start has destroyed the fly.
            if(moveFly && fly != null){
                fly.transform.position = Vector3.MoveTowards(fly.transform.position, tip.position, frog.variables.tongueSpeed * Time.deltaTime);
            }
            
        }
    }
}
