/*
 * Maps an InControl input device to a PlatformID by searching its name for fixed substrings, in
 * order, so the first match wins.
 */
using System;
using InControl;
using UnityEngine;

public static class InControlUtils
{
    public static PlatformID GetPlatformID( this InputDevice inputDevice )
    {
        var platform = PlatformID.None;

        if ( inputDevice.Name.Contains( "PlayStation" ) )
        {
            platform = PlatformID.PS4;
        }
        else if ( inputDevice.Name.Contains( "Keyboard" ) )
        {
            platform = PlatformID.DRMFree;
        }
        else if ( inputDevice.Name.Contains( "Switch" ) )
        {
            platform = PlatformID.Switch;
        }
        else
        {
            // Any name that matches none of the checks counts as XboxOne, so None is never
            // returned.
            platform = PlatformID.XboxOne;
        }

        return platform;
    }
}
