/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopSaleItemCard : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
