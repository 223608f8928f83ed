namespace BelbeRio.DataTypes {

    using System;

    /// <summary>
    /// Number follower class, use this to make a "logarithmic" follower with speed acceleration based on target
    /// It will start slow for higher values (e.g. 1000) and will speed up
    /// When the Value is about the same as targetValue it will slow down
    /// </summary>
    public class NumberFollower {

        //PRIVATE/PROTECTED VARS
        private int targetValue_;               //Private var, do not confuse with targetValue
        private int currentValue;               //Private var, do not confuse with Value
        /// <summary>
        /// Starts at -1, so a first target of -1 set right after construction fails the setter's
        /// change check and is ignored.
        /// </summary>
        private int lastTargetValue = -1;       //Last target value, used internally

        //FUNCTION-BASED VARS
        public float timer = 1;                 //Timer used for the follow function
        public bool dynamicSpeed = true;        //If true, the speed will be set dynamically based on targetValue

        /// <summary>
        /// Constructor of NumberFollower class
        /// </summary>
        /// <param name="startValue">Start value.</param>
        /// <param name="speed">Initial speed.</param>
        public NumberFollower(int startValue, float speed) {
            targetValue_ = startValue;
            currentValue = startValue;
            this.Speed = speed;
        }

        /// <summary>
        /// The value the follower moves towards
        /// </summary>
        /// <value>Integer target value</value>
        public int targetValue {
            get { return targetValue_; }
            set {
                // Assigning the same target again does nothing, so Speed is not recomputed
                // mid-run. Example: current 0, target 1000 gives Speed 1000 * 0.04 = 40.
                if (value != lastTargetValue) {
                    targetValue_ = value;
                    if (this.dynamicSpeed)
                        this.Speed = Math.Abs(value - this.currentValue) * 0.04f;
                    lastTargetValue = value;
                }
            }
        }

        /// <summary>
        /// The current value of the logarithmic value
        /// </summary>
        /// <value>Current logarithmic value</value>
        public int Value { get { return currentValue; } }

        /// <summary>
        /// Speed value calculated from the current value vs target value
        /// </summary>
        /// <value>Logarithmic speed</value>
        public float Speed { get; set; }    //public var

        /// <summary>
        /// Call the method every update to calculate the current number based on elapsed time.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time since the last time the method was called</param>
        public void Update(float elapsedTime) {
            if (currentValue != targetValue_) {
                //Number of digits of the target value minus start value
                int targetSurplus = targetValue_ - currentValue;
                // Digit count of the gap, e.g. 1000 gives 4 and 9 gives 1. The gap is nonzero
                // here, so Log10 stays finite.
                int decimalPlaces = (int)Math.Floor(Math.Log10(Math.Abs(targetSurplus)) + 1);
                // A step happens only once the timer drains to 0, and the timer then resets to 1.
                // With Speed 40 and 0.016 s per frame it drops by 64, so there is a step every
                // frame.
                this.timer -= elapsedTime * this.Speed * 100;
                if (this.timer <= 0) {
                    int speedMult = 1;
                    // Step size grows with the digit count. 1 digit gives 2; 4 digits give
                    // 1+4+13+22+31 = 71.
                    for (int i = 0; i < decimalPlaces; i++) {
                        speedMult += (decimalPlaces - i) + 10 * i;
                    }
                    if (targetSurplus > 0) {
                        currentValue += speedMult;
                        // The last step would overshoot, so the value is clamped onto the target.
                        if (currentValue >= targetValue_) {
                            currentValue = targetValue_;
                            // Resets the change check so that assigning the same target again
                            // after arrival is accepted and recomputes Speed.
                            this.lastTargetValue = int.MinValue + 1;
                        }
                    }
                    else {
                        currentValue -= speedMult;
                        if (currentValue <= targetValue_) {
                            currentValue = targetValue_;
                            this.lastTargetValue = int.MinValue + 1;
                        }
                    }

                    this.timer = 1f;
                }

            }
        }

        /// <summary>
        /// Jumps straight to the target. Recording it in lastTargetValue makes a later assignment
        /// of the same target a no-op.
        /// </summary>
        public void ClampToTarget(int target) {
            this.targetValue_ = target;
            this.lastTargetValue = target;
            this.currentValue = targetValue_;
        }

        /// <summary>
        /// Leaves lastTargetValue untouched, so the setter's change check is unaffected.
        /// </summary>
        public void ClampToTarget() {
            this.currentValue = targetValue_;
        }
    }
}
