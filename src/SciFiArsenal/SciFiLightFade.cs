using UnityEngine;

namespace SciFiArsenal {
	/// <summary>
	/// Dims the light linearly from its starting intensity to zero over life seconds, then
	/// optionally destroys the object.
	/// </summary>
	public class SciFiLightFade : MonoBehaviour {
		//Private variables
		private Light li;
		private float initIntensity;
	    //Public variables
		[Header("Seconds to dim the light")]
		public float life = 0.2f;
		/// <summary>
		/// When false, the object is kept after the light reaches zero.
		/// </summary>
		public bool killAfterLife = true;
		
		// Use this for initialization
		void Start () {
			//Find out whether we have light component
			if (gameObject.GetComponent<Light>()) 
			{
				//Find light and store initial intensity
				li = gameObject.GetComponent<Light>();
				// Each frame removes initIntensity * deltaTime / life, so intensity 2 with life
				// 0.2 loses 10 per second.
				initIntensity = li.intensity;
			} else {
				print("No light object found on " + gameObject.name);
			}
		}
		
		// Update is called once per frame
		void Update () {
			//If we has light component
			if (gameObject.GetComponent<Light>()) 
			{
				//Decrease remaining life
				li.intensity -= initIntensity * (Time.deltaTime / life);
				//If light dim has ended
				if (killAfterLife && li.intensity <= 0)
				{
					//Destroy game object
					Destroy (gameObject);
				}
			}
		}
	}
}
