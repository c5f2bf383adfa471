/*
 * Deactivates and then destroys its GameObject once DeathTimer seconds of scaled frame time have
 * passed.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour 
{
	public float DeathTimer = 10.0f;

	float timer = 0.0f;
	void Update () 
	{		
		if(timer >= DeathTimer)
		{
			gameObject.SetActive(false);
			Destroy (this.gameObject);
		}
		timer += Time.deltaTime;
	}
}
