/*
 * Scripted scene: a coroutine sizes the frog and starts its animation, then spins rotator one way
 * for 3 s, pauses 0.5 s, and spins it back for 3 s. The coroutine and Update share only rotate and
 * rotationSpeed. While rotate is set, Update turns the rotator, holds the camera's mouse button
 * override on, moves the tap icon to point and turns the frog toward it.
 */
using System.Collections;
using System.Collections.Generic;
using FIO.Camera.Components;
using FIO.Commons.Components;
using FIO.Frogs.Components;
using UnityEngine;

namespace FIO.Tutorials
{
  public class Rotating : MonoBehaviour
  {
    public Game game;
    public MainCamera cam;
    
    public Frog frog;
    public Transform rotator;
    public Transform point;

    private bool rotate = false;
    private float rotationSpeed = 100;

    private IEnumerator Start()
    {
      cam.mousePositionDisabled = true;

      frog.variables.game = game;
      frog.variables.Update(game.frogSize.Clamp(game.frogSize.min + frog.frogData.flies * game.frogFliesToSizeMult));

      yield return new WaitForSeconds(1);

      frog.frogAnimator.spriteSheetAnimator.Loop(0);

      yield return new WaitForSeconds(5);

      // The sign of rotationSpeed picks the spin direction, in degrees per second around z.
      rotationSpeed = -120;
      rotate = true;

      yield return new WaitForSeconds(3);

      rotate = false;

      yield return new WaitForSeconds(0.5f);

      rotationSpeed = 120;
      rotate = true;

      yield return new WaitForSeconds(3);

      rotate = false;

      // Update only ever turns the override on, so it is released here once spinning ends.
      cam.mouseButtonOverride = false;

      yield return null;
    }

    private void Update()
    {
      if (rotate)
      {
        cam.mouseButtonOverride = true;

        // Rotate
        rotator.eulerAngles += new Vector3(0, 0, 1) * rotationSpeed * Time.deltaTime;

        // Update tap icon pos.
        cam.tapIconPos = point.position;

        // Update frog angle.
        Vector3 dir = point.position - transform.position;
        // The angle from this object to point, minus 90. A point straight above gives atan2 = 90°,
        // so rotY 0; a point to the right gives 0 − 90 = −90.
        frog.frogData.rotY = (short) Mathf.RoundToInt(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90);
      }
    }
  }
}
