using UnityEngine;

[System.Serializable]
public class MegaControl {
    public float[] Times;
    [HideInInspector]
    public int lastkey = 0;         // last key we were interpolating from
    [HideInInspector]
    public float lasttime = 0.0f;

    /// <summary>
    /// Zero here; derived controls provide the actual interpolation.
    /// </summary>
    public virtual float GetFloat(float time) {
        return 0.0f;
    }

    public virtual Vector3 GetVector3(float time) {
        return Vector3.zero;
    }
    /// <summary>
    /// Times must be ascending. Returns mid with Times[mid] &lt;= t &lt;= Times[mid + 1]. When low
    /// and high start adjacent it returns 0.
    /// </summary>
    int BinSearch(float t, int low, int high) {
        int mid = 0;

        while ( high - low > 1 ) {
            mid = (high + low) / 2;
            if ( t < Times[ mid ] )
                high = mid;
            else if ( t > Times[ mid + 1 ] )
                low = mid;
            else
                break;
        }

        return mid;
    }

    // Find the control key that precedes the time, 't'
    //  on input the last known index is in lastkey
    public int GetKey(float t) {
        // quick out if we are at the start or end of control
        if ( t <= Times[ 1 ] )
            return 0;

        if ( t >= Times[ Times.Length - 1 ] )
            return Times.Length - 2;

        int key = lastkey;

        if ( t >= Times[ key ] && t < Times[ key + 1 ] )
            return key;

        return BinSearch( t, -1, Times.Length - 1 );
    }
}
