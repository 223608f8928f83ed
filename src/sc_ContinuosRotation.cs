using UnityEngine;

/// <summary>
/// Spins around Z with a speed that decays faster each frame, and stops near zero rotation after
/// the time limit or once speed drops to 2% of its start.
/// </summary>
public class sc_ContinuosRotation : MonoBehaviour
{
		public float speed = 1.0f;
		public float duration = 1000;
		float timer;
		public float speedDecay;

		float initialSpeed;
		float initialSpeedDecay;

		bool initialized;

		// Use this for initialization
		void Start ()
		{
				// Captures the inspector values once so every re-enable restarts from the same
				// speed and decay.
				if (!initialized) {
						initialSpeed = speed;
						initialSpeedDecay = speedDecay;
				}
				initialized = true;
		}

		void OnEnable ()
		{
				// OnEnable can run before Start, so initial values are captured here if needed.
				if (!initialized)
						Start ();

				Reset ();
		}
	
		// Update is called once per frame
		void Update ()
		{
				transform.Rotate (new Vector3 (0, 0, Time.deltaTime * speed));
				timer += Time.deltaTime;

				speed *= (1 - speedDecay);
				// Decay grows 1% per frame, so the slowdown accelerates.
				speedDecay *= 1.01f;

				if (timer > duration || speed <= initialSpeed * 0.02f) {
						// Disables only within 4 degrees of zero rotation, so it keeps spinning
						// past the stop condition until it gets there.
						if (transform.eulerAngles.z <= 4 || transform.eulerAngles.z >= 356)
								enabled = false;
				}

		}

		public void Reset ()
		{
				timer = 0;
				speed = initialSpeed;
				speedDecay = initialSpeedDecay;
		}
}
