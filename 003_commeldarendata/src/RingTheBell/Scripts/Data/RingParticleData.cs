/*
 * A Unity asset, created from the editor menu, that maps tag strings to particle prefabs through a
 * list of Particle entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "RingParticleData", menuName = "ScriptableObjects/RingParticleData", order = 3)]
    public class RingParticleData : ScriptableObject
    {
        public List<Particle> Particles;
        
        public GameObject GetParticle(string tag)
        {
            // The tag must exist in Particles: Find returns null when nothing matches, and reading
            // RingParticle from it would then throw. With duplicate tags the first entry wins.
            return this.Particles.Find(particle => particle.Tag == tag).RingParticle;
        }
    }

    [Serializable]
    public class Particle
    {
        public String Tag;
        public GameObject RingParticle;
    }
}
