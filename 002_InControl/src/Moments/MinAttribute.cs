/*
 * Inspector property attribute that carries a readonly float minimum set at construction.
 */
using UnityEngine;

namespace Moments {
    public sealed class MinAttribute : PropertyAttribute {
        public readonly float min;
        public MinAttribute(float min) {
            this.min = min;
        }
    }
}
