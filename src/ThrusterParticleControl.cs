/*
 * Scales thruster particle sizes by a power value for each side. Start records each particle
 * system's constant start size for each thruster set and side. SetTrusterPower then sets each
 * system's startSizeMultiplier to that recorded size times the power for its side, so Start must
 * run before any power is applied.
 */
using UnityEngine;

public class ThrusterParticleControl : MonoBehaviour
{
    // pass the left and right thruster power to this script, this script will set the thrustervfx power based on the power given.

    // find all the particle in the corresponding thruster position
    // set the power = speed
    [SerializeField]
    private ThrusterInfo[] trusterInfos;

    /// <summary>
    /// Indexed [thruster set][particle], matching the shapes of the particle arrays in
    /// trusterInfos.
    /// </summary>
    private float[][] LeftThrusterOriginalSize;
    private float[][] RightThrusterOriginalSize;

    private void Start()
    {
        int length = trusterInfos.Length;

        LeftThrusterOriginalSize = new float[length][];
        RightThrusterOriginalSize = new float[length][];
        for (int a = 0; a < length; a++)
        {
            int l = trusterInfos[a].LeftThrusterParticles.Length;
            LeftThrusterOriginalSize[a] = new float[l];
            for (int b = 0; b < l; b++)
            {
                LeftThrusterOriginalSize[a][b] = trusterInfos[a].LeftThrusterParticles[b].main.startSize.constant;
            }
        }

        for (int a = 0; a < length; a++)
        {
            int l = trusterInfos[a].RightThrusterParticles.Length;
            RightThrusterOriginalSize[a] = new float[l];
            for (int b = 0; b < l; b++)
            {
                RightThrusterOriginalSize[a][b] = trusterInfos[a].RightThrusterParticles[b].main.startSize.constant;
            }
        }
    }

    public void SetTrusterPower(float leftThrusterPower, float rightThrusterPower)
    {
        int length = trusterInfos.Length;
        for (int a = 0; a < length; a++)
        {
            SetPower(trusterInfos[a].LeftThrusterParticles, LeftThrusterOriginalSize[a], leftThrusterPower);
            SetPower(trusterInfos[a].RightThrusterParticles, RightThrusterOriginalSize[a], rightThrusterPower);
        }
    }

    private void SetPower(ParticleSystem[] thrusterParticles, float[] originalSize, float power)
    {
        int length = thrusterParticles.Length;
        for (int a = 0; a < length; a++)
        {
            ParticleSystem.MainModule main = thrusterParticles[a].main;
            // Uses the recorded size rather than the current one, so repeated calls do not
            // compound: a size of 0.5 at power 1.6 gives 0.8, power 1 restores 0.5, and power 0
            // shrinks it to nothing.
            main.startSizeMultiplier = originalSize[a] * power;
        }
    }
}
