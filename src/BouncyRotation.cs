/*
 * Rotates the transform away from its starting Euler angles by up to rotationAmount_degrees on
 * each axis, using one BouncyFloat over 0..1 per axis so the turn overshoots and settles with
 * bounces. FixedUpdate copies the inspector fields into the three BouncyFloats on every physics
 * step, advances them by the fixed timestep, and writes the base angle plus value times amount. It
 * then restarts or destroys the component per Loop: Synced waits until every axis is done, while
 * the other modes act on each axis separately. Go(axisIndex) decides per Direction whether a run
 * starts fresh, reverses, or continues from the current angle.
 */
using UnityEngine;
using BelbeRio.DataTypes;

public class BouncyRotation : MonoBehaviour {

    public enum Direction { Unidirectional, Bidirectional, Incremental }
    public enum Loop { Loop, OneShot, OneShotAndDestroy }
    /// <summary>
    /// The DegreesPerSecond modes divide speed by the axis's absolute rotation amount to get range
    /// fractions per second; PercentPerSecond uses speed directly as that fraction.
    /// </summary>
    public enum SpeedMode { DegreesPerSecond_Independent, DegreesPerSecond_Synced, PercentPerSecond }

    public Vector3 rotationAmount_degrees = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Base Euler angles that the rotation offsets are added to; Incremental mode moves this base
    /// forward before each run.
    /// </summary>
    private Vector3 originalRotation;
    private BouncyFloat[] bouncyFloat = new BouncyFloat[3];

    public SpeedMode speedMode = SpeedMode.DegreesPerSecond_Synced;
    public Vector3 speed = new Vector3(10f ,10f ,10f);
    public Direction direction;
    public Loop loop = Loop.OneShot;

    public float bounceSize = 0.2f;
    public float reboundDecay;

    public bool autoStart = true;
    private bool initialized;

    public bool inverseDirection = false;
    public bool rebound = false;

    /// <summary>
    /// The BouncyFloat speeds given here are replaced in every FixedUpdate, so they matter only
    /// before the first step, for example to Go()'s nonzero speed check when autoStart calls it.
    /// </summary>
    void Initialize()
    {
        originalRotation.x = transform.rotation.eulerAngles.x;
        originalRotation.y = transform.rotation.eulerAngles.y;
        originalRotation.z = transform.rotation.eulerAngles.z;

        if (speedMode == SpeedMode.DegreesPerSecond_Independent || speedMode == SpeedMode.DegreesPerSecond_Synced)
        {
            bouncyFloat[0] = new BouncyFloat(0f, 1f, speed.x/rotationAmount_degrees.x, bounceSize, bounceSize, speed.x / rotationAmount_degrees.x, speed.x/ rotationAmount_degrees.x, rebound);
            bouncyFloat[1] = new BouncyFloat(0f, 1f, speed.y / rotationAmount_degrees.y, bounceSize, bounceSize, speed.y / rotationAmount_degrees.y, speed.y / rotationAmount_degrees.y, rebound);
            bouncyFloat[2] = new BouncyFloat(0f, 1f, speed.z / rotationAmount_degrees.z, bounceSize, bounceSize, speed.z / rotationAmount_degrees.z, speed.z / rotationAmount_degrees.z, rebound);
        }
        else
        {
            bouncyFloat[0] = new BouncyFloat(0f, 1f, speed.x, bounceSize, bounceSize, speed.x/rotationAmount_degrees.x, speed.x, rebound);
            bouncyFloat[1] = new BouncyFloat(0f, 1f, speed.y, bounceSize, bounceSize, speed.y / rotationAmount_degrees.y, speed.y, rebound);
            bouncyFloat[2] = new BouncyFloat(0f, 1f, speed.z, bounceSize, bounceSize, speed.z / rotationAmount_degrees.z, speed.z, rebound);
        }
        if (autoStart == true)
            Go();

        initialized = true;
    }

    /// <summary>
    /// OnEnable runs before Start, so initialization happens as soon as the component is first
    /// enabled; the flag limits it to one run.
    /// </summary>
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

    /// <summary>
    /// Settings are re-read on every step, so inspector changes take effect while a run is in
    /// progress.
    /// </summary>
    void FixedUpdate()
    {
        for (int i = 0; i < bouncyFloat.Length; i++)
        {
            bouncyFloat[i].ReboundDecay = reboundDecay;
            bouncyFloat[i].FinalBounceSize = bounceSize;
            bouncyFloat[i].InitialBounceSize = bounceSize;
            if (speedMode == SpeedMode.DegreesPerSecond_Independent || speedMode == SpeedMode.DegreesPerSecond_Synced)
            {
                switch (i)
                {
                    case 0:
                        // Example: speed.x 90 and rotationAmount_degrees.x 45 give Speed 2, which
                        // crosses the range in 0.5 s, and a bounce speed of 4.4 radians per
                        // second.
                        if (rotationAmount_degrees.x != 0)
                        {
                            bouncyFloat[i].Speed = speed.x / Mathf.Abs(rotationAmount_degrees.x);
                            bouncyFloat[i].FinalBounceSpeed = (speed.x / Mathf.Abs(rotationAmount_degrees.x))*2.2f;
                            bouncyFloat[i].InitialBounceSpeed = (speed.x / Mathf.Abs(rotationAmount_degrees.x)) * 2.2f;
                        }
                        else
                        {
                            // An axis with no rotation gets zero speeds, so BouncyFloat.Go()
                            // refuses to start it and it stays at rest.
                            bouncyFloat[i].Speed = 0;
                            bouncyFloat[i].FinalBounceSpeed = 0; ;
                            bouncyFloat[i].InitialBounceSpeed = 0;
                        }
                        break;
                    case 1:
                        if (rotationAmount_degrees.y != 0)
                        {
                            bouncyFloat[i].Speed = speed.y / Mathf.Abs(rotationAmount_degrees.y);
                            bouncyFloat[i].FinalBounceSpeed = (speed.y / Mathf.Abs(rotationAmount_degrees.y)) * 2.2f;
                            bouncyFloat[i].InitialBounceSpeed = (speed.y / Mathf.Abs(rotationAmount_degrees.y)) * 2.2f;
                        }
                        else
                        {
                            bouncyFloat[i].Speed = 0;
                            bouncyFloat[i].FinalBounceSpeed = 0; ;
                            bouncyFloat[i].InitialBounceSpeed = 0;
                        }
                        break;
                    case 2:
                        if (rotationAmount_degrees.z != 0)
                        {
                            bouncyFloat[i].Speed = speed.z / Mathf.Abs(rotationAmount_degrees.z);
                            bouncyFloat[i].FinalBounceSpeed = (speed.z / Mathf.Abs(rotationAmount_degrees.z)) * 2.2f;
                            bouncyFloat[i].InitialBounceSpeed = (speed.z / Mathf.Abs(rotationAmount_degrees.z)) * 2.2f;
                        }
                        else
                        {
                            bouncyFloat[i].Speed = 0;
                            bouncyFloat[i].FinalBounceSpeed = 0; ;
                            bouncyFloat[i].InitialBounceSpeed = 0;
                        }
                        break;
                }
            }
            else
            {
                switch (i)
                {
                    case 0:
                        bouncyFloat[i].Speed = speed.x;
                        // Bounce phases run 2.2 times the travel rate in radians per second, e.g.
                        // speed 1 makes the initial overshoot last pi/2.2, about 1.4 s.
                        bouncyFloat[i].FinalBounceSpeed = speed.x * 2.2f;
                        bouncyFloat[i].InitialBounceSpeed = speed.x * 2.2f;
                        break;
                    case 1:
                        bouncyFloat[i].Speed = speed.y;
                        bouncyFloat[i].FinalBounceSpeed = speed.y * 2.2f;
                        bouncyFloat[i].InitialBounceSpeed = speed.y * 2.2f;
                        break;
                    case 2:
                        bouncyFloat[i].Speed = speed.z;
                        bouncyFloat[i].FinalBounceSpeed = speed.z * 2.2f;
                        bouncyFloat[i].InitialBounceSpeed = speed.z * 2.2f;
                        break;
                }
            }
            
            bouncyFloat[i].rebound = rebound;
            bouncyFloat[i].Update(Time.fixedDeltaTime);
        }

        // inverseDirection flips the sign of every axis offset.
        int inverseMultiplicator = 1;
        if (inverseDirection == true)
            inverseMultiplicator = -1;

        float calculatedX = originalRotation.x;
        if (rotationAmount_degrees.x != 0)
            calculatedX += bouncyFloat[0].Value * rotationAmount_degrees.x*inverseMultiplicator;
        float calculatedY = originalRotation.y;
        if (rotationAmount_degrees.y != 0)
            calculatedY += bouncyFloat[1].Value * rotationAmount_degrees.y * inverseMultiplicator;
        float calculatedZ = originalRotation.z;
        if (rotationAmount_degrees.z != 0)
            calculatedZ += bouncyFloat[2].Value * rotationAmount_degrees.z * inverseMultiplicator;
        // Each step writes absolute angles from the base, not an increment on the previous step.
        transform.eulerAngles = new Vector3(calculatedX, calculatedY, calculatedZ);

        int statusCounter = 0;
        for (int i = 0; i < bouncyFloat.Length; i++)
        {
            // statusCounter counts the axes that are done: at rest in Left or Right, or in any
            // other stage with a zero speed or amount.
            if (bouncyFloat[i].currentStatus == BouncyFloat.Status.Right || bouncyFloat[i].currentStatus == BouncyFloat.Status.Left)
            {
                statusCounter++;
                // In these modes each resting axis is restarted, or the component destroyed,
                // without waiting for the other axes; Destroy(this) removes only this component.
                if (speedMode == SpeedMode.PercentPerSecond || speedMode == SpeedMode.DegreesPerSecond_Independent)
                {
                    switch (loop)
                    {
                        case Loop.Loop:
                            Go(i);
                            break;
                        case Loop.OneShotAndDestroy:
                            Destroy(this);
                            break;
                    }
                }
            }
            else
            {
                switch (i)
                {
                    case 0:
                        if (speed.x == 0 || rotationAmount_degrees.x == 0)
                            statusCounter++;
                        break;
                    case 1:
                        if (speed.y == 0 || rotationAmount_degrees.y == 0)
                            statusCounter++;
                        break;
                    case 2:
                        if (speed.z == 0 || rotationAmount_degrees.z == 0)
                            statusCounter++;
                        break;
                }
            }
        }

        // Synced mode restarts or destroys only when all three axes are done, so their runs begin
        // together.
        if (speedMode == SpeedMode.DegreesPerSecond_Synced && statusCounter == bouncyFloat.Length)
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
        for (int i = 0; i < bouncyFloat.Length; i++)
            Go(i);
    }

    private void Go(int axisIndex)
    {
        // Unidirectional and Incremental reset the axis to Left so that every run goes from 0 to
        // 1; Bidirectional skips the reset, so a run from Right goes back down to 0 and the motion
        // alternates.
        if (direction == Direction.Unidirectional || direction == Direction.Incremental)
        {
            if (direction == Direction.Incremental)
            {
                // Incremental first takes the current angle as the new base, so with 90 degrees
                // successive runs end 90, 180 and 270 degrees past the first base.
                switch (axisIndex)
                {
                    case 0:
                        originalRotation.x = transform.rotation.eulerAngles.x;
                        break;
                    case 1:
                        originalRotation.y = transform.rotation.eulerAngles.y;
                        break;
                    case 2:
                        originalRotation.z = transform.rotation.eulerAngles.z;
                        break;
                }
            }
            bouncyFloat[axisIndex].Reset();
        }
        bouncyFloat[axisIndex].Go();
    }
}
