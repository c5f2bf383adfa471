/*
 * Inspector-serialized particle systems for the left and right sides of one thruster set.
 */
using System;
using UnityEngine;

[Serializable]
public class ThrusterInfo
{
    public ParticleSystem[] LeftThrusterParticles;
    public ParticleSystem[] RightThrusterParticles;
}
