/*
 * Animates a value across a clamped range as Update is called with elapsed time, optionally
 * overshooting the end it leaves with a sine-shaped bounce before moving and the end it reaches
 * with a bounce after arriving. Go() arms a move only while resting at either end; the next Update
 * leaves that resting state, and each later Update advances the current stage by deltaTime times
 * that stage's speed. The travel position lives in a ClampedFloat, while Value carries the output,
 * which lies outside the range during bounces.
 */
using System;

namespace BelbeRio.DataTypes
{
    public class BouncyFloat
    {
        /// <summary>
        /// Used when rebound is on: the final bounce's amplitude shrinks by this fraction per
        /// radian of bounce phase, so at 0.05 it reaches zero once the phase passes 20 radians, a
        /// little over three full swings.
        /// </summary>
        private const float DEFAULT_REBOUND_DECAY = 0.05f;

        public enum Status
        {
            InitialBounce,
            Left,
            MovingRight,
            MovingLeft,
            FinalBounce,
            Right
        }

        /// <summary>
        /// Output value; it follows the clamped position while moving, but bounces push it past Min
        /// or Max.
        /// </summary>
        private float _value;

        private ClampedFloat clampedFloat;

        /// <summary>
        /// Records where a bounce came from, which decides the end it overshoots and the stage that
        /// follows it.
        /// </summary>
        private Status _previousStatus;
        private Status _currentStatus = Status.Left;

        /// <summary>
        /// Sine phase in radians of the current bounce, restarted at 0 on entering each bounce.
        /// </summary>
        private float bounceCounter;

        /// <summary>
        /// Set by Go() and cleared when a move finishes or on Reset; only the Left and Right stages
        /// read it.
        /// </summary>
        private bool go;

        public bool rebound;

        public BouncyFloat(float minValue, float maxValue, float speed, float initialBounceSize, float finalBounceSize, bool rebound)
        : this(minValue, maxValue, speed, initialBounceSize, finalBounceSize, speed, speed, rebound)
        { }

        /// <summary>
        /// Starts at rest at minValue in Left; the ClampedFloat starts at 0 clamped into the range,
        /// so its position can differ from _value until a move sets it from an end, e.g. range
        /// -1..1 gives 0 against -1.
        /// </summary>
        public BouncyFloat(float minValue, float maxValue, float speed, float initialBounceSize, float finalBounceSize, float initialBounceSpeed, float finalBounceSpeed, bool rebound)
        {
            clampedFloat = new ClampedFloat(minValue, maxValue);
            Speed = speed;
            InitialBounceSize = initialBounceSize;
            FinalBounceSize = finalBounceSize;
            InitialBounceSpeed = initialBounceSpeed;
            FinalBounceSpeed = finalBounceSpeed;
            _value = minValue;
            this.rebound = rebound;
            ReboundDecay = DEFAULT_REBOUND_DECAY;
        }

        public float Speed { get; set; }

        public float InitialBounceSpeed { get; set; }

        public float FinalBounceSpeed { get; set; }

        public float InitialBounceSize { get; set; }

        public float FinalBounceSize { get; set; }

        public float MinValue
        {
            get { return clampedFloat.Min; }
            set { clampedFloat.Min = value; }
        }

        public float MaxValue
        {
            get { return clampedFloat.Max; }
            set { clampedFloat.Max = value; }
        }

        public float Value
        {
            get
            {
                return _value;
            }
        }

        public Status currentStatus
        {
            get { return _currentStatus; }
        }

        public float ReboundDecay { get; set; }

        /// <summary>
        /// Advances one step of the stage machine; call it once per tick, since all speeds are
        /// applied per unit of deltaTime.
        /// </summary>
        public void Update(float deltaTime)
        {
            switch (_currentStatus)
            {
                case Status.Left:
                    // Leaving rest uses up this Update; the value only starts to change on the
                    // next one.
                    if (go)
                    {
                        if (InitialBounceSize != 0)
                        {
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.InitialBounce;
                            bounceCounter = 0f;
                        }
                        else
                        {
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.MovingRight;
                            clampedFloat.Value = clampedFloat.Min;
                        }
                    }
                    break;
                case Status.InitialBounce:
                    // Example: InitialBounceSpeed 2.2 and deltaTime 0.02 add 0.044 radians per
                    // step, so the sine stays positive for about 72 steps until the phase passes
                    // pi.
                    bounceCounter += deltaTime * InitialBounceSpeed;
                    float bounceAmount = (clampedFloat.Max - clampedFloat.Min) * InitialBounceSize * (float)Math.Sin(bounceCounter);

                    // Only the positive first half of the sine is used; once it turns non-positive
                    // the bounce is over.
                    if (bounceAmount <= 0f)
                        bounceAmount = 0f;

                    // Overshoots outward from the end being left: below Min when starting from
                    // Left, above Max when starting from Right.
                    if (_previousStatus == Status.Left)
                        _value = clampedFloat.Min - bounceAmount;
                    else
                        _value = clampedFloat.Max + bounceAmount;

                    if (bounceAmount == 0f)
                    {
                        if (_previousStatus == Status.Left)
                        {
                            _currentStatus = Status.MovingRight;
                            clampedFloat.Value = clampedFloat.Min;
                        }
                        else
                        {
                            _currentStatus = Status.MovingLeft;
                            clampedFloat.Value = clampedFloat.Max;
                        }
                        _previousStatus = Status.InitialBounce;
                    }

                    break;
                case Status.MovingRight:
                    // Clamp stores Max itself when a step overshoots, so this exact float
                    // comparison holds on the step that reaches the end.
                    if (clampedFloat.AddDelta(deltaTime * Speed) == clampedFloat.Max)
                    {
                        if (FinalBounceSize != 0)
                        {
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.FinalBounce;
                            bounceCounter = 0f;
                        }
                        else
                        {
                            // With no final bounce the move finishes here, and clearing go means a
                            // new Go() is needed for the next move.
                            go = false;
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.Right;
                        }
                    }
                    _value = clampedFloat.Value;
                    break;
                case Status.MovingLeft:
                    if (clampedFloat.AddDelta(-deltaTime * Speed) == clampedFloat.Min)
                    {
                        if (FinalBounceSize != 0)
                        {
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.FinalBounce;
                            bounceCounter = 0f;
                        }
                        else
                        {
                            go = false;
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.Left;
                        }
                    }
                    _value = clampedFloat.Value;
                    break;
                case Status.FinalBounce:
                    bool requestFinish = false;
                    float bounceScale = 1f;

                    // The scale uses the phase from before this step's increment and falls
                    // linearly with it, e.g. 0.5 after 10 radians at decay 0.05.
                    if (rebound)
                        bounceScale = 1f - ReboundDecay *bounceCounter;

                    bounceCounter += deltaTime * FinalBounceSpeed;
                    float bounceAmount_ = (clampedFloat.Max - clampedFloat.Min) * FinalBounceSize * bounceScale * (float)Math.Sin(bounceCounter);

					// Without rebound only the first half swing is shown and the bounce ends once
					// the sine goes negative; with rebound, negative swings are kept, carrying the
					// value back inside the range, and the bounce ends only when the decaying
					// scale reaches zero.
					if (!rebound && bounceAmount_ < 0f)
					{
						bounceAmount_ = 0f;
						requestFinish = true;
					}
                    else if(rebound && bounceScale <= 0f)
                    {
                        bounceAmount_ = 0f;
                        requestFinish = true;
                    }

                    // Overshoots beyond the end just reached: above Max after MovingRight, below
                    // Min after MovingLeft.
                    if (_previousStatus == Status.MovingRight)
                        _value = clampedFloat.Max + bounceAmount_;
                    else
                        _value = clampedFloat.Min - bounceAmount_;

                    // Settles at rest on the end just reached; because the amount was zeroed, the
                    // finishing step leaves the value exactly at that end.
                    if (requestFinish)
                    {
                        if (_previousStatus == Status.MovingRight)
                            _currentStatus = Status.Right;
                        else
                            _currentStatus = Status.Left;
                        _previousStatus = Status.FinalBounce;
                        go = false;
                    }

                    break;
                case Status.Right:
                    if (go)
                    {
                        if (InitialBounceSize != 0)
                        {
                            _previousStatus = _currentStatus;
                            _currentStatus = Status.InitialBounce;
                            bounceCounter = 0f;
                        }
                        else
                        {
                            _previousStatus = _currentStatus;
                            clampedFloat.Value = clampedFloat.Max;
                            _currentStatus = Status.MovingLeft;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false and arms nothing unless resting in Left or Right with a nonzero Speed; the
        /// move itself begins on the next Update.
        /// </summary>
        public bool Go()
        {
            if (_currentStatus == Status.Left || _currentStatus == Status.Right)
            {
                if (Speed != 0f)
                {
                    go = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forces the resting Left state at Min from any stage, cancelling a bounce or move in
        /// progress and any pending Go().
        /// </summary>
        public void Reset()
        {
            _value = clampedFloat.Min;
            clampedFloat.Value = clampedFloat.Min;
            _currentStatus = Status.Left;
            _previousStatus = Status.Left;
            go = false;
        }
    }
}
