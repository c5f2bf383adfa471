/*
 * Applies the Animator's built-in root motion only while applyRootMotion is enabled.
 */
using UnityEngine;

public class RootMotionHandler : MonoBehaviour
{
    Animator animator;

    void Awake ()
    {
        animator = GetComponent<Animator>();
    }

    void OnAnimatorMove ()
    {
        // Defining OnAnimatorMove leaves root motion to this script, so returning here drops it.
        if (!animator.applyRootMotion)
            return;
            
        animator.ApplyBuiltinRootMotion();

    }
}
