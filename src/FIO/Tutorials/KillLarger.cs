/*
 * Tutorial where a smaller frog lands on a larger one and kills it. frog has 500 flies and frog2
 * has 10000, and each is sized from its count. Start times the sequence with waits. frog2 jumps to
 * x −100, then frog jumps to y 30. Half a second later frog2 is replaced by a splat, a camera
 * shake and 150 scattered flies.
 */
using UnityEngine;
using System;
using System.Collections;

using FIO.Commons.Components;
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Flies.Components;

namespace FIO.Tutorials
{
    public class KillLarger : MonoBehaviour
    {
        public Game game;
        public MainCamera cam;
        public Frog frog;
        public Frog frog2;

        public GameObject splatPrefab, flyPrefab;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            cam.mousePositionDisabled = true;

            frog.variables.game = game;
            frog2.variables.game = game;
            frog.frogData.flies = 500;
            frog2.frogData.flies = 10000;
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            frog2.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog2.frogData.flies * game.frogFliesToSizeMult), false);
            // Turns frog2 to face the opposite way from the −90 used by the other tutorials.
            frog2.frogData.rotY = 90;

            yield return new WaitForSeconds(5f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);
            frog2.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            frog2.frogData.jumpPosX = -100;
            yield return new WaitForSeconds(2.1f);
            frog.frogData.jumpPosY = 30;
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(0, 30, 0);

            yield return new WaitForSeconds(.5f);

            var sp = GameObject.Instantiate(splatPrefab);
            // 15 × 8 = 120, the same scale KillLargerFail uses for frog2's splat.
            sp.transform.localScale = Vector3.one * 15 * 8;
            sp.transform.position = frog2.transform.position;
            sp.GetComponent<SpriteRenderer>().color = frog2.frogAnimator.deathColor;
            cam.Shake(8);

            // 150 flies within 30 units of the spot where frog2 died.
            SpawnFlies(150, 30, frog2.transform.position);

            Destroy(frog2.gameObject);

            yield return null;
        }


        /// <summary>
        /// Places count flies around orig. The direction comes from a random point in a square,
        /// normalized. If both parts are zero, Unity's Normalize leaves a zero vector and the fly
        /// sits on orig. The distance is a float in [0, spread], and the rotation is random.
        /// </summary>
        void SpawnFlies(int count, float spread, Vector3 orig){
            for(int i = 0; i < count; i++){

                Vector3 dir = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0);
                dir.Normalize();

                float dist = UnityEngine.Random.Range(0, spread);

                var fly = GameObject.Instantiate(flyPrefab);
                fly.transform.position = orig + (dir * dist);
                fly.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));

                // Integer Random.Range excludes its max, so Length lets every fly color be picked.
                fly.GetComponent<Fly>().SetColor(game.flyColors[UnityEngine.Random.Range(0, game.flyColors.Length)]);
            }
        }
    }
}
