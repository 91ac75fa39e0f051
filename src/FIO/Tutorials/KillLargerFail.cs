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
    /// Like KillLarger, but both frogs die. frog first turns toward (40, 20) and then jumps there.
    /// Half a second later the camera shakes and each frog is replaced by a splat and a spill of
    /// flies. The larger frog's splat and spill are bigger.
    /// </summary>
    public class KillLargerFail : MonoBehaviour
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
            frog2.frogData.rotY = 90;


            // Aims at (40, 20) with atan2 minus 90. A frog at the origin gives atan2(20, 40) ≈
            // 26.57°, and 26.57 − 90 rounds to −63.
            Vector3 target = new Vector3(40, 20, 0) - frog.transform.position;
            frog.frogData.rotY = (short)Mathf.RoundToInt((Mathf.Atan2(target.y, target.x) * Mathf.Rad2Deg) - 90);

            yield return new WaitForSeconds(5f);
            frog.frogAnimator.spriteSheetAnimator.Loop(0);
            frog2.frogAnimator.spriteSheetAnimator.Loop(0);

            yield return new WaitForSeconds(5);
            frog2.frogData.jumpPosX = -100;
            yield return new WaitForSeconds(2.1f);
            frog.frogData.jumpPosX = 40;
            frog.frogData.jumpPosY = 20;
            cam.mouseButtonUpOverride = true;
            cam.tapIconPos = new Vector3(40, 20, 0);

            yield return new WaitForSeconds(.5f);
            cam.Shake(9);

            var sp = GameObject.Instantiate(splatPrefab);
            sp.transform.localScale = Vector3.one * 15 * 8;
            sp.transform.position = frog2.transform.position;
            sp.GetComponent<SpriteRenderer>().color = frog2.frogAnimator.deathColor;

            sp = GameObject.Instantiate(splatPrefab);
            // 3 × 8 = 24, a fifth of frog2's 120, to match the smaller frog.
            sp.transform.localScale = Vector3.one * 3 * 8;
            sp.transform.position = frog.transform.position;
            sp.GetComponent<SpriteRenderer>().color = frog.frogAnimator.deathColor;

            SpawnFlies(150, 30, frog2.transform.position);
            // The smaller frog spills 60 flies within 10 units, against frog2's 150 within 30.
            SpawnFlies(60, 10, frog.transform.position);

            Destroy(frog2.gameObject);
            Destroy(frog.gameObject);

            yield return null;
        }


        /// <summary>
        /// Scatters count flies with random direction, distance up to spread and rotation. A zero
        /// random vector leaves its fly exactly on orig.
        /// </summary>
        void SpawnFlies(int count, float spread, Vector3 orig){
            for(int i = 0; i < count; i++){

                Vector3 dir = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0);
                dir.Normalize();

                float dist = UnityEngine.Random.Range(0, spread);

                var fly = GameObject.Instantiate(flyPrefab);
                fly.transform.position = orig + (dir * dist);
                fly.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));

                // Integer Random.Range never returns its upper bound, so every index stays inside
                // flyColors.
                fly.GetComponent<Fly>().SetColor(game.flyColors[UnityEngine.Random.Range(0, game.flyColors.Length)]);
            }
        }
    }
}
