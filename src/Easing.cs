using UnityEngine;

/// <summary>
/// Each curve maps k in 0..1 to a value that is 0 at k = 0 and 1 at k = 1. Back and Elastic
/// overshoot in between.
/// </summary>
public class Easing
{
    // linear interpolation (no easing)
    public static float Linear( float k ) { return k; }
 
    // quadratic easing in - accelerating from zero velocity
    public class Quadratic {
        public static float In( float k ) { return k * k; }
 
        // quadratic easing out - decelerating to zero velocity
        public static float Out( float k ) { return k * ( 2f - k ); }
 
        // quadratic easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            // k is doubled so each half runs over 0..1 and is then scaled by 0.5. For example, k =
            // 0.25 gives 0.5 * 0.5 * 0.5 = 0.125.
            if ( ( k *= 2f ) < 1f ) return 0.5f * k * k;
            // The pre-decrement shifts k into the second half before the product is taken.
            return - 0.5f * ( --k * ( k - 2f ) - 1f );
        }
    }
 
    // cubic easing in - accelerating from zero velocity
    public class Cubic {
        public static float In( float k ) { return k * k * k; }
 
        // cubic easing out - decelerating to zero velocity
        public static float Out( float k ) { return 1f + ( --k ) * k * k; }
 
        // cubic easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f ) return 0.5f * k * k * k;
            return 0.5f * ( ( k -= 2f ) * k * k + 2f );
        }
    }
 
    // quartic easing in - accelerating from zero velocity
    public class Quartic {
        public static float In( float k ) { return k * k * k * k; }
 
        // quartic easing out - decelerating to zero velocity
        public static float Out( float k ) { return 1f - ( --k ) * k * k * k; }
 
        // quartic easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f) return 0.5f * k * k * k * k;
            return -0.5f * ( ( k -= 2f ) * k * k * k - 2f );
        }
    }
 
    // quintic easing in - accelerating from zero velocity
    public class Quintic {
        public static float In( float k ) { return k * k * k * k * k; }
 
        // quintic easing out - decelerating to zero velocity
        public static float Out( float k ) { return 1f + ( --k ) * k * k * k * k; }
 
        // quintic easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f ) return 0.5f * k * k * k * k * k;
            return 0.5f * ( ( k -= 2f ) * k * k * k * k + 2f );
        }
    }
 
    // sinusoidal easing in - accelerating from zero velocity
    public class Sinusoidal {
        public static float In( float k ) { return 1f - Mathf.Cos( k * Mathf.PI / 2f ); }
 
        // sinusoidal easing out - decelerating to zero velocity
        public static float Out( float k ) { return Mathf.Sin( k * Mathf.PI / 2f ); }
 
        // sinusoidal easing in/out - accelerating until halfway, then decelerating
        public static float InOut( float k ) { return 0.5f * ( 1f - Mathf.Cos( Mathf.PI * k ) ); }
    }
 
    // exponential easing in - accelerating from zero velocity
    public class Exponential {
        /// <summary>
        /// 1024^(k-1) equals 2^(10k-10). At k = 0 that would be 1/1024, so 0 is forced.
        /// </summary>
        public static float In( float k ) { return k == 0f ? 0f : Mathf.Pow( 1024f, k - 1f ); }
 
        // exponential easing out - decelerating to zero velocity
        public static float Out( float k ) { return k == 1f ? 1f : 1f - Mathf.Pow( 2f, - 10f * k ); }
 
        // exponential easing in/out - accelerating until halfway, then decelerating
        public static float InOut( float k ) {
            // Both ends are forced for the same reason as In and Out.
            if ( k == 0f ) return 0f;
            if ( k == 1f ) return 1f;
            if ( ( k *= 2f ) < 1f ) return 0.5f * Mathf.Pow( 1024f, k - 1f );
            return 0.5f * ( - Mathf.Pow( 2f, - 10f * ( k - 1f ) ) + 2f );
        }
    }
 
    // circular easing in - accelerating from zero velocity
    public class Circular {
        public static float In( float k ) { return 1f - Mathf.Sqrt( 1f - k * k ); }
 
        // circular easing out - decelerating to zero velocity
        public static float Out( float k ) { return Mathf.Sqrt( 1f - ( --k ) * k ); }
 
        // circular easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f) return - 0.5f * ( Mathf.Sqrt( 1f - k * k) - 1);
            return 0.5f * ( Mathf.Sqrt( 1f - ( k -= 2f) * k) + 1f );
        }
    }
 
    // elastic easing in - accelerating from zero velocity (use when value > 1f, else it's too sensitive)
    // "amplitude" and "period" are the respective multipliers of 2 and 10 here
    public class Elastic {
        public static float In( float k ) {
            if ( k == 0f ) return 0;
            if ( k == 1f ) return 1f;
            // The decrement of k inside Pow also changes the k used by Sin.
            return - Mathf.Pow( 2, 10 * ( k -= 1f ) ) * Mathf.Sin( ( k - 0.1f ) * ( 2 * Mathf.PI ) / 0.4f );
        }

        public static float Out( float k ) {
            if ( k == 0f ) return 0;
            if ( k == 1f ) return 1f;
            return Mathf.Pow( 2, -10 * k ) * Mathf.Sin( ( k - 0.1f ) * ( 2 * Mathf.PI ) / 0.4f ) + 1f;
        }

        // elastic easing in/out - acceleration until halfway, then deceleration
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f ) return -0.5f * Mathf.Pow( 2, 10 * ( k -= 1f ) ) * Mathf.Sin( ( k - 0.1f ) * ( 2 * Mathf.PI ) / 0.4f  );
            // Here k is decremented inside Pow before Sin reads it, as in In.
            return Mathf.Pow( 2, -10 * ( k -= 1f ) ) * Mathf.Sin( ( k - 0.1f ) * ( 2 * Mathf.PI ) / 0.4f ) * 0.5f + 1f;
        }
    }
 
    // back easing in - backtracking slightly, then reversing direction and moving to target
    public class Back {
        /// <summary>
        /// s sets how far the curve dips below 0 or beyond 1. s2 enlarges it for InOut, because
        /// each half is squeezed into half the time.
        /// </summary>
        static private float s = 1.70158f;
        static private float s2 = s * 1.525f;
    
        public static float In( float k ) {
            return k * k * ( ( s + 1f ) * k - s );
        }
    
        public static float Out( float k ) {
            // The assignment shifts k by -1 before the remaining factors read it.
            return ( k = k - 1f ) * k * ( ( s + 1f ) * k + s ) + 1f;
        }
    
        public static float InOut( float k ) {
            if ( ( k *= 2f ) < 1f ) return 0.5f * ( k * k * ( ( s2 + 1f ) * k - s2 ) );
            return 0.5f * ( ( k -= 2f ) * k * ( ( s2 + 1f ) * k + s2 ) + 2f );
        }
    }

    public class Bounce {
 
        // bounce easing in
        public static float In( float k ) { return 1f - Out( 1f - k ); }
 
        // bounce easing out
        public static float Out( float k ) {
            // Four parabola arcs peak at 1. At k = 1, 7.5625 * (1 - 2.625/2.75)^2 + 0.984375 =
            // 0.015625 + 0.984375 = 1.
            if (k < ( 1f / 2.75f)) {
                return 7.5625f * k * k;
            } else if (k < ( 2f / 2.75f)) {
                return 7.5625f * ( k -= (1.5f / 2.75f) ) * k + 0.75f;
            } else if (k < ( 2.5f / 2.75f )) {
                return 7.5625f * ( k -= ( 2.25f / 2.75f ) ) * k + 0.9375f;
            } else {
                return 7.5625f * ( k -= ( 2.625f / 2.75f ) ) * k + 0.984375f;
            }
        }
 
        // bounce easing in/out
        public static float InOut( float k ) {
            // Bounce.In is run on the first half and Bounce.Out on the second, each squeezed to
            // half height.
            if (k < 0.5f) return In(k*2f) * 0.5f;
            return Out(k*2f-1f) * 0.5f + 0.5f;
        }
    }
}
