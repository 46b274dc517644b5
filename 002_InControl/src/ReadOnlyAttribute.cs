/*
 * Inspector property attribute holding a display name, which stays empty unless the constructor
 * receives one.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute {
  
    public string displayName {
        get;
        private set;
    } 

    public ReadOnlyAttribute(string _displayName = "") {
        displayName = _displayName;
    }
}
