/*
 * Turns the main camera each physics step by the Rotation input times RotateSpeed, with Rotation.x
 * driving yaw and Rotation.y driving pitch, and holds pitch within 80 degrees either way.
 */
using UnityEngine;

public class CameraRotateController : MonoBehaviour
{
    [HideInInspector]
    public Vector2 Rotation;

    public float RotateSpeed = 2f;

    Transform cameraTransform;
    Vector3 rotate;

    void Start()
    {
        cameraTransform = GameObject.FindWithTag("MainCamera").transform;
    }

    void FixedUpdate()
    {
        if (Rotation.x != 0 || Rotation.y != 0)
        {
            rotate.Set(cameraTransform.localEulerAngles.x + (Rotation.y * RotateSpeed), cameraTransform.localEulerAngles.y + (Rotation.x * RotateSpeed), cameraTransform.localEulerAngles.z);

            float angle = rotate.x;
            // Euler x reads back as 0 to 360, so values above 180 are mapped to negatives first;
            // 350 becomes -10 and passes, while 270 becomes -90 and is clamped to -80.
            angle = angle > 180 ? angle - 360 : angle;
            if (angle > 80f)
            {
                rotate.x = 80f;
            }

            if (angle < -80f)
            {
                rotate.x = -80f;
            }

            cameraTransform.localEulerAngles = rotate;
        }
    }
}
