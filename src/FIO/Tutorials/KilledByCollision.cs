using UnityEngine;
using System;
using System.Collections;

using FIO.Commons.Components;
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Flies.Components;

namespace FIO.Tutorials
{
    /// <summary>
    /// Tutorial where the player's frog jumps into a larger frog and dies. frog2 is given 500
    /// flies, and frog keeps its own count. After 5 s the frog jumps to x 80. 0.47 s later it is
    /// replaced by a splat and 10 scattered flies, and the frog object is destroyed.
    /// </summary>
    public class KilledByCollision : MonoBehaviour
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
            // Only frog2's fly count is set, so frog2 ends up larger than frog unless frog already
            // holds 500 or more flies.
            frog2.frogData.flies = 500;
            frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult), false);
            frog2.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog2.frogData.flies * game.frogFliesToSizeMult), false);
            frog.frogData.rotY = -90;

            yield return new WaitForSeconds(1f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(80, 0, 0);
            frog.frogData.jumpPosX = 80;

            yield return new WaitForSeconds(.47f);

            var sp = GameObject.Instantiate(splatPrefab);
            // A scale of 1 × 8, far smaller than the 120 used for frog2 in KillLarger.
            sp.transform.localScale = Vector3.one * 8;
            sp.transform.position = frog.transform.position;
            sp.GetComponent<SpriteRenderer>().color = frog.frogAnimator.deathColor;

            // 10 flies within 4 units of where the frog died.
            SpawnFlies(10, 4, frog.transform.position);

            Destroy(frog.gameObject);

            yield return null;
        }


        /// <summary>
        /// Spawns count flies at random distances in [0, spread] from orig, each with a random
        /// heading and a random color from flyColors.
        /// </summary>
        void SpawnFlies(int count, float spread, Vector3 orig){
            for(int i = 0; i < count; i++){

                Vector3 dir = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0);
                dir.Normalize();

                float dist = UnityEngine.Random.Range(0, spread);

                var fly = GameObject.Instantiate(flyPrefab);
                fly.transform.position = orig + (dir * dist);
                fly.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));

                fly.GetComponent<Fly>().SetColor(game.flyColors[UnityEngine.Random.Range(0, game.flyColors.Length)]);
            }
        }
    }
}
