/*
 * Serializable set of particle systems, prefabs and transforms for visual effects, including the
 * water splash prefabs that WaterSplash spawns through Tweakables.VFX.
 */
using UnityEngine;

[System.Serializable]
public class VFXVars {


#pragma warning disable 0414

        public ParticleSystem bodyCollision;
        public GameObject characterSlam;
        public GameObject genericExplosion;
        public ParticleReferencer hitReact;
        public ParticleSystem jump;
        public ParticleSystem poundLand;
        // water
        public GameObject downSplash;
        public GameObject upSplash;
        public GameObject radialGlow;
        public ParticleSystem bubblePop;
        public Transform buildingHit;
        public Transform buildingDestroy;
        public Transform buildingGrow;
        public ParticleSystem[] fireworks;
        public ParticleSystem confetti;
#pragma warning restore 0414

}
