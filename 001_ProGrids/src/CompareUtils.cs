/*
 * Extension methods that apply a comparison chosen at run time, as value.CompareTo(type, other),
 * to int, float or bool operands. The int and float overloads handle all six CompareType
 * operators. The bool overload handles only Equal and NotEqual and returns false when asked for an
 * ordering.
 */
using UnityEngine;

public static class CompareUtils
{
    public static bool CompareTo( this int value, CompareType compareType, int compareTo )
    {
        switch ( compareType )
        {
            case CompareType.Greater:
                return value > compareTo;
            case CompareType.GEqual:
                return value >= compareTo;
            case CompareType.Less:
                return value < compareTo;
            case CompareType.LEqual:
                return value <= compareTo;
            case CompareType.Equal:
                return value == compareTo;
            case CompareType.NotEqual:
                return value != compareTo;
        }

        // This is reached only for a CompareType value outside the six named members, such as an
        // integer cast to the enum.
        return false;
    }

    public static bool CompareTo( this float value, CompareType compareType, float compareTo )
    {
        switch ( compareType )
        {
            case CompareType.Greater:
                return value > compareTo;
            case CompareType.GEqual:
                return value >= compareTo;
            case CompareType.Less:
                return value < compareTo;
            case CompareType.LEqual:
                return value <= compareTo;
            case CompareType.Equal:
                // Float equality allows a difference up to Mathf.Epsilon, the smallest positive
                // float, so in practice only values that are exactly equal, or nearly so, count as
                // Equal.
                return Mathf.Abs( compareTo - value ) < Mathf.Epsilon;
            case CompareType.NotEqual:
                return Mathf.Abs( compareTo - value ) > Mathf.Epsilon;
        }

        return false;
    }

    public static bool CompareTo( this bool value, CompareType compareType, bool compareTo )
    {
        switch ( compareType )
        {
            case CompareType.Equal:
                return value == compareTo;
            case CompareType.NotEqual:
                return value != compareTo;
        }

        return false;
    }
}
