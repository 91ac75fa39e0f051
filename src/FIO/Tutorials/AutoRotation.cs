/*
 * Scripted tutorial in which a frog jumps right and then eats three flies in turn, rotating toward
 * each one. Start is a coroutine that sets frog data fields on a timeline of waits, so the frog
 * components act out each step. Update only pulls flies toward the tongue tip once Start has
 * raised their flag. Each fly is destroyed shortly after its flag is set. fly2 goes first,
 * straight ahead, then fly1, then fly3.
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
    public class AutoRotation : MonoBehaviour
    {
        public Game game;
        public MainCamera cam;
        public Frog frog;
        public Fly fly1, fly2, fly3;
        public Transform tip;

        /// <summary>
        /// Written by Start and read each frame by Update. A fly starts moving only when its flag
        /// becomes true.
        /// </summary>
        bool moveFly1, moveFly2, moveFly3;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            fly1.SetColor(game.flyColors[3]);
            fly2.SetColor(game.flyColors[4]);
            fly3.SetColor(game.flyColors[5]);

            cam.mousePositionDisabled = true;

            frog.variables.game = game;
            // Size is frogSize.min plus flies times frogFliesToSizeMult, passed through
            // frogSize.Clamp.
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            // With the rotation formula used below, a target along +x gives 0 − 90 = −90, so −90
            // faces the jump target at x 40.
            frog.frogData.rotY = -90;

            yield return new WaitForSeconds(1f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(40, 0, 0);
            frog.frogData.jumpPosX = 40;

            yield return new WaitForSeconds(.7f); //wait for jump 40
            // collecting starts the tongue toward collectionPosX, and returning pulls it back.
            // Flies move only once returning is set.
            frog.frogData.collectionState = (byte)NetworkedCollectionState.collecting;
            frog.frogData.collectionPosX = 60;
            
            yield return new WaitForSeconds(.4f); //wait for collect start 60
            moveFly2 = true;
            frog.frogData.collectionState = (byte)NetworkedCollectionState.returning;
            
            yield return new WaitForSeconds(.2f); //wait for fly2 to reach
            Destroy(fly2.gameObject);

            yield return new WaitForSeconds(.1f);

            // Aims at fly1 using the angle of the vector from frog to fly, minus 90. A fly
            // straight above the frog gives 90 − 90 = 0.
            Vector3 target = fly1.transform.position - frog.transform.position;
            frog.frogData.rotY = (short)Mathf.RoundToInt((Mathf.Atan2(target.y, target.x) * Mathf.Rad2Deg) - 90);

            yield return new WaitForSeconds(.3f);
            frog.frogData.collectionState = (byte)NetworkedCollectionState.collecting;
            // The tongue target for fly1 is (43, 11). fly3 later uses (45, −10).
            frog.frogData.collectionPosX = 43;
            frog.frogData.collectionPosY = 11;
            
            yield return new WaitForSeconds(.4f); //wait for collect start 43
            moveFly1 = true;
            frog.frogData.collectionState = (byte)NetworkedCollectionState.returning;
            
            yield return new WaitForSeconds(.2f); //wait for fly1 to reach
            Destroy(fly1.gameObject);




            yield return new WaitForSeconds(.1f);

            // Same aiming as for fly1, now toward fly3 after fly1 is gone.
            target = fly3.transform.position - frog.transform.position;
            frog.frogData.rotY = (short)Mathf.RoundToInt((Mathf.Atan2(target.y, target.x) * Mathf.Rad2Deg) - 90);

            yield return new WaitForSeconds(.5f);
            frog.frogData.collectionState = (byte)NetworkedCollectionState.collecting;
            frog.frogData.collectionPosX = 45;
            frog.frogData.collectionPosY = -10;
            
            yield return new WaitForSeconds(.4f); //wait for collect start 45
            moveFly3 = true;
            frog.frogData.collectionState = (byte)NetworkedCollectionState.returning;
            
            yield return new WaitForSeconds(.2f); //wait for fly3 to reach
            Destroy(fly3.gameObject);

            yield return null;
        }

        // Update is called once per frame
        void Update()
        {

            // MoveTowards steps tongueSpeed × deltaTime toward the tip without overshooting. The
            // null check skips flies already destroyed by Start.
            if(moveFly1 && fly1 != null){
                fly1.transform.position = Vector3.MoveTowards(fly1.transform.position, tip.position, frog.variables.tongueSpeed * Time.deltaTime);
            }

            if(moveFly2 && fly2 != null){
                fly2.transform.position = Vector3.MoveTowards(fly2.transform.position, tip.position, frog.variables.tongueSpeed * Time.deltaTime);
            }
            
            if(moveFly3 && fly3 != null){
                fly3.transform.position = Vector3.MoveTowards(fly3.transform.position, tip.position, frog.variables.tongueSpeed * Time.deltaTime);
            }
        }
    }
}
