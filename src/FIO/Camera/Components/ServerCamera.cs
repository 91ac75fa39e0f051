/*
 * Pans with the Horizontal and Vertical axes at moveSpeed units per second and zooms with the
 * scroll wheel by step, clamped to minSize..maxSize.
 */
using UnityEngine;

namespace FIO.Camera.Components {
	public class ServerCamera : MonoBehaviour {
		public UnityEngine.Camera cam;

		public int minSize = 10, maxSize = 1000, step = 10;
		
		public float moveSpeed = 10;

		void LateUpdate () {
			transform.position += new Vector3(Input.GetAxis("Horizontal") * Time.deltaTime * moveSpeed, Input.GetAxis("Vertical") * Time.deltaTime * moveSpeed, 0);
			cam.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * step;
			cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, minSize, maxSize);
		}
	}
}
