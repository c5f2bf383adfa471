/*
 * Component with no fields or methods; attaching it adds no behaviour to a GameObject.
 */
using UnityEngine;

public class DestructPlaceHolder : MonoBehaviour
{

}
