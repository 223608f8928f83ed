using UnityEngine;

public class sc_FX_ShrinkingToast : MonoBehaviour {

    public float speed = 1f;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        // The shrink is exponential: with speed 1 at 60 fps it reaches 0.001 after about 7 s. If
        // deltaTime*speed is 1 or more, the object is destroyed at once.
        transform.localScale *= (1f - Time.deltaTime * speed);
        if (transform.localScale.x <= 0.001f)
        {
            Destroy(this.gameObject);
        }
	}
}
