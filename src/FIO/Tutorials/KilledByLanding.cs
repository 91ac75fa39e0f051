/*
 * Scripted scene played by a Unity coroutine that starts with the component. It sets up two frogs,
 * sizes each from its fly count, faces the first frog and starts its animation. It then fakes a
 * tap at x 80 so the first frog's jump target moves there. After 0.9 more seconds it swaps the
 * second frog for a tinted splat and a burst of randomly coloured flies.
 */
using System.Collections;
using System.Collections.Generic;
using FIO.Camera.Components;
using FIO.Commons.Components;
using FIO.Flies.Components;
using FIO.Frogs.Components;
using UnityEngine;

namespace FIO.Tutorials
{
  public class KilledByLanding : MonoBehaviour
  {
    public Game game;
    public MainCamera cam;
    public Frog frog;
    public Frog frog2;

    public GameObject splatPrefab;
    public GameObject flyPrefab;

    private IEnumerator Start()
    {
      // Frog sizing reads game settings through variables.game, so both frogs need the reference
      // before Update is called below.
      cam.mousePositionDisabled = true;

      frog.variables.game = game;
      frog2.variables.game = game;

      // The fly count must be set before the size is computed on the next line.
      frog.frogData.flies = 500;
      // Size is min plus flies times frogFliesToSizeMult, clamped to the frogSize range. With 500
      // flies the large product is capped at the range's upper bound.
      frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult));
      // The second frog keeps whatever fly count it already had.
      frog2.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog2.frogData.flies * game.frogFliesToSizeMult));

      frog.frogData.rotY = -90;

      yield return new WaitForSeconds(1);

      frog.frogAnimator.spriteSheetAnimator.Loop(0);

      yield return new WaitForSeconds(5);

      // Together with tapIconPos and jumpPosX, this makes the camera act as if a tap was released
      // at x 80, and sends the frog there.
      cam.mouseButtonUpOverride = true;
      cam.tapIconPos = new Vector3(80, 0, 0);
      frog.frogData.jumpPosX = 80;

      yield return new WaitForSeconds(.9f);

      GameObject go = Instantiate(splatPrefab);
      // The splat is enlarged eight times and tinted with the removed frog's death colour.
      go.transform.localScale = Vector3.one * 8;
      go.transform.position = frog2.transform.position;
      go.GetComponent<SpriteRenderer>().color = frog2.frogAnimator.deathColor;

      // Ten flies are scattered within 7 units of the second frog's position.
      SpawnFlies(10, 7, frog2.transform.position);

      // The whole frog2 GameObject is removed, leaving its splat.
      Destroy(frog2.gameObject);

      yield return null;
    }

    /// <summary>
    /// Places count fly prefabs around orig, each at a random unit direction times a random
    /// distance in [0, spread]. Each fly gets a random z rotation and a random entry of
    /// game.flyColors.
    /// </summary>
    private void SpawnFlies(int count, float spread, Vector3 orig)
    {
      for (int i = 0; i < count; i++)
      {
        // Get a random direction.
        Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
        // If both random components are near zero, the vector cannot be normalised and the fly
        // lands on orig.
        dir.Normalize();

        // Get a random distance (0 -> spread).
        float dist = Random.Range(0, spread);

        // Spawn fly at random position.
        GameObject flyObj = Instantiate(flyPrefab);
        flyObj.transform.position = orig + dir * dist;
        flyObj.transform.eulerAngles = new Vector3(0, 0, Random.Range(0f, 360f));

        Fly fly = flyObj.GetComponent<Fly>();
        // The int Range excludes its max, so Length lets every flyColors entry be picked.
        fly.SetColor(game.flyColors[Random.Range(0, game.flyColors.Length)]);
      }
    }
  }
}
