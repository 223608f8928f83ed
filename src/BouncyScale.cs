/*
 * Scales the transform between initialScale and finalScale times its starting local scale, driven
 * each frame by one BouncyFloat over 0..1 so the change overshoots and settles with bounces.
 * Update copies the inspector settings into the BouncyFloat, advances it by Time.deltaTime, writes
 * the new scale, and then restarts or destroys the component per Loop once the BouncyFloat is at
 * rest.
 */
using UnityEngine;
using BelbeRio.DataTypes;

public class BouncyScale : MonoBehaviour
{
    public enum Direction { Unidirectional, Bidirectional }
    public enum Loop { Loop, OneShot, OneShotAndDestroy }
  
    public float initialScale = 0.5f;
    public float finalScale = 1.0f;
    /// <summary>
    /// Disable one axis by leaving it to 0
    /// </summary>
    public Vector3 scaleFactor = new Vector3(1, 1, 1);
    private Vector3 originalScale;
    
    private BouncyFloat bouncyFloat_;
    public BouncyFloat bouncyFloat
    {
        get { return bouncyFloat_; }
    }
    public Direction direction;
    public bool autoStart = true;
    public Loop loop = Loop.OneShot;
    private bool initialized;
    public float speed = 10f;
    public float bounceSize = 0.2f;

    public bool rebound = false;
    public float reboundDecay;

    void Initialize()
    {
        originalScale = transform.localScale;

        // speed is a fraction of the 0..1 range per second, e.g. 10 makes a move take 0.1 s.
        bouncyFloat_ = new BouncyFloat(0f, 1f, speed, bounceSize, bounceSize, speed, speed, rebound);

        if (autoStart == true)
            bouncyFloat_.Go();

        if(initialScale < 0)
        {
            initialScale = 0;
            Debug.LogWarning("BouncyScale: initialScale cannot be less than 0");
        }
        if (finalScale < 0)
        {
            finalScale = 0;
            Debug.LogWarning("BouncyScale: finalScale cannot be less than 0");
        }

        initialized = true;
    }

    void OnEnable()
    {
        if (!initialized)
            Initialize();
    }

    // Use this for initialization
    void Start()
    {
        if (!initialized)
            Initialize();
    }
	
	// Update is called once per frame
	void Update () 
    {
        bouncyFloat_.ReboundDecay = reboundDecay;
        bouncyFloat_.FinalBounceSize = bounceSize;
        bouncyFloat_.InitialBounceSize = bounceSize;
        bouncyFloat_.FinalBounceSpeed = speed*2.2f;
        bouncyFloat_.InitialBounceSpeed = speed*2.2f;
        bouncyFloat_.Speed = speed;
        bouncyFloat_.rebound = rebound;
        bouncyFloat_.Update(Time.deltaTime);

        float calculatedX = originalScale.x;
        // Works out to the original times initialScale + v·f·(finalScale − initialScale), e.g. v
        // 1.2, f 1 and scales 0.5 and 1 give 1.1; Max keeps the result non-negative when a bounce
        // below 0 with initialScale 0 would make it negative.
        if (scaleFactor.x != 0)
            calculatedX = Mathf.Max(0f, originalScale.x * ((1 - bouncyFloat_.Value * scaleFactor.x) * initialScale + bouncyFloat_.Value * scaleFactor.x * finalScale));
        float calculatedY = originalScale.y;
        if (scaleFactor.y != 0)
            calculatedY = Mathf.Max(0f, originalScale.y * ((1 - bouncyFloat_.Value * scaleFactor.y) * initialScale + bouncyFloat_.Value * scaleFactor.y * finalScale));
        float calculatedZ = originalScale.z;
        if (scaleFactor.z != 0)
            calculatedZ = Mathf.Max(0f, originalScale.z * ((1 - bouncyFloat_.Value * scaleFactor.z) * initialScale + bouncyFloat_.Value * scaleFactor.z * finalScale));
        transform.localScale = new Vector3(calculatedX, calculatedY, calculatedZ);

        // Update runs before this check, so a move that has just started has already left rest; a
        // component that was never started is also in Left, so Loop starts it and
        // OneShotAndDestroy removes it on its first frame.
        if (bouncyFloat_.currentStatus == BouncyFloat.Status.Right || bouncyFloat_.currentStatus == BouncyFloat.Status.Left)
        {
            switch (loop)
            {
                case Loop.Loop:
                    Go();
                    break;
                case Loop.OneShotAndDestroy:
                    Destroy(this);
                    break;
            }
        }
	}

    public void Go()
    {
        if (!initialized)
            Initialize();

        // Does nothing while the component is disabled; Unidirectional resets to Left so every run
        // goes from 0 to 1, while Bidirectional runs back from Right.
        if (enabled)
        {
            if (direction == Direction.Unidirectional)
                bouncyFloat_.Reset();
            bouncyFloat_.Go();
        }
    }
}
