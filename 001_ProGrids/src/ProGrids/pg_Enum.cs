using UnityEngine;

namespace ProGrids
{
	public static class pg_Enum
	{
		/// <summary>
		/// Return a Vector3 that has the axis component (x, y, z) of @v removed.
		/// </summary>
		public static Vector3 InverseAxisMask(Vector3 v, Axis axis)
		{
			// The sign of the axis is ignored. For example, (2,3,4) with Y or NegY gives (2,0,4).
			// An unlisted axis returns v unchanged.
			switch(axis)
			{
                case Axis.X:
                case Axis.NegX:
                    return Vector3.Scale(v, new Vector3(0f, 1f, 1f));
                case Axis.Y:
                case Axis.NegY:
                    return Vector3.Scale(v, new Vector3(1f, 0f, 1f));
                case Axis.Z:
                case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(1f, 1f, 0f));
				default:
					return v;
			}
		}

		/// <summary>
		/// Scale a Vector by the absolute value of the axis value.
		/// </summary>
		public static Vector3 AxisMask(Vector3 v, Axis axis)
		{
			// This keeps only the chosen component, whatever its sign. For example, (2,3,4) with
			// NegX gives (2,0,0). An unlisted axis returns v unchanged.
			switch(axis)
			{
                case Axis.X:
                case Axis.NegX:
                    return Vector3.Scale(v, new Vector3(1f, 0f, 0f));
                case Axis.Y:
                case Axis.NegY:
                    return Vector3.Scale(v, new Vector3(0f, 1f, 0f));
                case Axis.Z:
                case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(0f, 0f, 1f));
				default:
					return v;
			}
		}

		/// <summary>
		/// Returns a value, in meters, of the current snapping unit.
		/// </summary>
		/// <param name="su">The SnapUnit value to return in meters.</param>
		/// <returns>The amount, in meters, of the specified SnapUnit.</returns>
		public static float SnapUnitValue(SnapUnit su)
		{
			// Values are metres per unit. For example, Foot gives 0.3048, so 10 feet is 3.048 m.
			// An unknown unit falls back to 1.
			switch(su)
			{
				case SnapUnit.Meter:
					return 1f;
				case SnapUnit.Centimeter:
					return .01f;
				case SnapUnit.Millimeter:
					return .001f;
				case SnapUnit.Inch:
					return .0254f - .000000013f;	// The number is subtracted by an 'epsilon' (here arbitrarily chosen) to ensure that
												// grid-to-object scaling comparisions (which don't perfectly represent the float value)
												// do not cause rounding errors that result in improperly rprinted geometry.
				case SnapUnit.Foot:
					return .3048f;
				case SnapUnit.Yard:
					return .9144f;
				case SnapUnit.Parsec:
					return 5f;
				default:
					return 1;
			}
		}
	}
}
