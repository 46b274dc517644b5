/*
 * Specializes Sensor for any MonoBehaviour, adding no behavior of its own.
 */
using UnityEngine;

public class MBSensor : Sensor<MonoBehaviour>
{
}
