/*
 * Holds a float kept within a min and max: every setter and AddDelta re-clamps right after
 * writing, so when Min does not exceed Max the value always lies within the range. It also offers
 * value equality, addition that returns a new instance, and conversions to float and int.
 */
using UnityEngine;

namespace BelbeRio.DataTypes
{
    public class ClampedFloat
    {
        private float _value;
        private float _minValue;
        private float _maxValue;

        /// <summary>
        /// startValue is clamped at once, e.g. (0, 1, 5) starts at 1.
        /// </summary>
        public ClampedFloat(float minValue, float maxValue, float startValue)
        {
            _value = startValue;
            _minValue = minValue;
            _maxValue = maxValue;
            Clamp();
        }

        /// <summary>
        /// Starts from 0 clamped into range, e.g. (2, 5) starts at 2.
        /// </summary>
        public ClampedFloat(float minValue, float maxValue)
        :this(minValue, maxValue, 0)
        { }

        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                Clamp();
            }
        }

        /// <summary>
        /// Changing a bound re-clamps the current value, e.g. lowering Max from 1 to 0.5 moves a
        /// value of 0.8 to 0.5.
        /// </summary>
        public float Min
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                Clamp();
            }
        }

        public float Max
        {
            get
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                Clamp();
            }
        }

        /// <summary>
        /// Returns the value after clamping, which callers compare with Min or Max to detect
        /// reaching an end.
        /// </summary>
        public float AddDelta(float delta)
        {
            _value += delta;
            Clamp();
            return _value;
        }

        /// <summary>
        /// Min is checked first, so if Min exceeds Max the value ends at Min.
        /// </summary>
        private void Clamp()
        {
            if (_value < _minValue)
                _value = _minValue;
            else if(_value > _maxValue)
                _value = _maxValue;
        }

        public override string ToString()
        {
            // Prints the bounds around the value, e.g. value 0.5 in 0..1 gives |0 <-[0.5]-> 1|.
            return string.Format("|{1} <-[{0}]-> {2}|", _value, _minValue, _maxValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ClampedFloat))
                return false;

            ClampedFloat cf = (ClampedFloat)obj;
            // Equal only when value, Min and Max all match exactly.
            if (_value == cf.Value)
                if (_minValue == cf._minValue)
                    if (_maxValue == cf._maxValue)
                        return true;

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same three floats that Equals compares, so equal instances get equal
            // hashes.
            return new Vector3(_value, Min, Max).GetHashCode();
        }

        public static bool operator ==(ClampedFloat a, ClampedFloat b)
        {
            // Checks for null by reference first so that comparing with null never calls Equals on
            // a null operand.
            if(ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(ClampedFloat a, ClampedFloat b)
        {
            return !(a==b);
        }

        public static ClampedFloat operator +(ClampedFloat cf, float v)
        {
            // Copies the operand before adding, so the original instance is left unchanged; the
            // result is clamped, e.g. 0.8 + 0.5 in 0..1 gives 1.
            cf = new ClampedFloat(cf._minValue, cf._maxValue, cf._value);
            cf.AddDelta(v);
            return cf;
        }

        public static ClampedFloat operator +(ClampedFloat cf, int v)
        {
            return cf + (float)v;
        }

        public static implicit operator float(ClampedFloat clampedFloat)
        {
            return clampedFloat.Value;
        }

        public static explicit operator int(ClampedFloat clampedFloat)
        {
            // The cast truncates toward zero, e.g. 2.7 gives 2.
            return (int)clampedFloat.Value;
        }
    }
}
