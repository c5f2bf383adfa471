/*
 * Abstract component whose subclasses define what BackEvent does for their own object.
 */
using UnityEngine;

public abstract class ModalBackEvent : MonoBehaviour 
{
    public abstract void BackEvent();
}
