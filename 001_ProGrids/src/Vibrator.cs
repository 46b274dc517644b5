/*
 * Tracks rumble per input device in _activeVibrations and counts each entry's time down with
 * unscaled time, so a zero timeScale does not prolong it. When an entry runs out, the device is
 * stopped and the entry dropped. Vibrate merges a new request into an existing entry for the same
 * device instead of adding a second one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vibrator : Singleton<Vibrator>
{
    protected List<VibrationData> _activeVibrations = new List<VibrationData>();

    protected void Update()
    {
        for ( int i = 0; i < _activeVibrations.Count; ++i )
        {
            VibrationData data = _activeVibrations[i];
            data.time -= Time.unscaledDeltaTime;
            if ( data.time <= 0 )
            {
                data.inputDevice.StopVibration();
                // Decrementing i after RemoveAt makes the next pass revisit this index, which now
                // holds the following entry; the same step keeps StopAllVibration from skipping
                // entries.
                _activeVibrations.RemoveAt( i-- );
            }
            else
            {
                _activeVibrations[i] = data;
            }
        }
    }

    public static void StopAllVibration()
    {
        if ( DoesExist() )
        {
            for ( int i = 0; i < instance._activeVibrations.Count; ++i )
            {
                instance._activeVibrations[i].inputDevice.StopVibration();
                instance._activeVibrations.RemoveAt( i-- );
            }
        }
    }

    public void Vibrate( VibrationData inVibration )
    {
        int? foundIndex = null;
        for ( int i = 0; i < _activeVibrations.Count; ++i )
        {
            // If several entries match, the last one found is used.
            if ( _activeVibrations[i].inputDevice == inVibration.inputDevice )
            {
                foundIndex = i;
            }
        }

        VibrationData data = new VibrationData();
        if ( foundIndex != null )
        {
            data = _activeVibrations[foundIndex.Value];

            data.inputDevice = inVibration.inputDevice;
            // Merging keeps the larger of each value: an existing 0.2 s at strength 0.5 plus a
            // request for 0.5 s at 0.3 becomes 0.5 s at 0.5. A weaker request therefore never
            // shortens or dims a stronger one.
            data.time = Mathf.Max( data.time, inVibration.time );
            data.leftStrength = Mathf.Max( data.leftStrength, inVibration.leftStrength );
            data.rightStrength = Mathf.Max( data.rightStrength, inVibration.rightStrength );

            _activeVibrations[foundIndex.Value] = data;
        }
        else
        {
            data = inVibration;
            _activeVibrations.Add( inVibration );
        }

        // The device is driven with the merged strengths, not just the request's.
        data.inputDevice.Vibrate( data.leftStrength, data.rightStrength );
    }
}
