/*
 * Describes a float range and maps values between it and the 0–1 interval. GetValue clamps its
 * input and interpolates, GetValueNormalized is its inverse after Clamp, and the random helpers
 * draw through GetValue.
 */
using System;
using UnityEngine;

namespace FIO.Helpers
{
    [Serializable]
    public class MinMax
    {
        public float min;
        public float max;

        public float GetValue(float normalizedOffset)
        {
            if (normalizedOffset < 0f)
            {
                normalizedOffset = 0f;
            }
            else if (normalizedOffset > 1f)
            {
                normalizedOffset = 1f;
            }

            // Example: min 2, max 6 and offset 0.25 give 2 + 4 × 0.25 = 3. An offset of 1.5 is
            // clamped to 1 and gives 6.
            return min + ((max - min)*normalizedOffset);
        }

        public float GetValueNormalized(float value)
        {
            var clampedValue = Clamp(value);
            // With min 2 and max 6, a value of 3 gives 0.25. When min equals max this computes
            // 0/0, which is NaN.
            return ((clampedValue - min) / (max - min));
        }

        public float Random()
        {
            return GetValue(UnityEngine.Random.Range(0f, 1f));
        }

        public float RandomRange(float minNormalized, float maxNormalized)
        {
            // Both bounds are mapped and clamped first, and Unity's float Random.Range includes
            // both ends.
            return UnityEngine.Random.Range(GetValue(minNormalized), GetValue(maxNormalized));
        }

        public bool InRangeInclusive(float value)
        {
            return (value >= min && value <= max);
        }

        public bool InRangeExclusive(float value)
        {
            return (value > min && value < max);
        }

        public float Clamp(float value)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }

            return value;
        }
    }
}
