/*
 * Gives the main camera a quick zoom kick: the field of view drops by strength at once, then is
 * given back in three equal steps over the following frames.
 */
using System.Collections;
using UnityEngine;

public class CameraPunch : MonoBehaviour
{
    Camera mCamera;

    void Awake()
    {
        mCamera = Camera.main;
    }

    public IEnumerator Punch(float strength)
    {
        if (mCamera == null)
        {
            mCamera = Camera.main;
        }

        mCamera.fieldOfView -= strength;

        yield return null;

        const int n = 3;
        // With strength 6, each of the three frames adds 2 degrees back.
        float distanceTick = strength / n;
        for (int i = 0; i < n; i++)
        {
            yield return null;

            mCamera.fieldOfView += distanceTick;
        }
    }

}
