using UnityEngine;

namespace SciFiArsenal {
	/// <summary>
	/// Spins the object every frame about either its local axes or the world axes.
	/// </summary>
	public class SciFiRotation : MonoBehaviour {

		public enum spaceEnum {Local, World};
		public spaceEnum rotateSpace;
		/// <summary>
		/// Degrees per second per axis, so (0, 90, 0) turns a quarter around Y each second.
		/// </summary>
		[Header("Rotate axises by degrees per second")]
		public Vector3 rotateVector = Vector3.zero;

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
			//Rotate game object around it's Local axises define by rotateVector
			if (rotateSpace == spaceEnum.Local)
			{
				// Scaling by deltaTime keeps the speed independent of frame rate.
				transform.Rotate(rotateVector*Time.deltaTime);
			}
			//Rotate game object around it's World axises define by rotateVector
			if (rotateSpace == spaceEnum.World)
			{
				transform.Rotate(rotateVector*Time.deltaTime, Space.World);
			}
		}
	}
}
