/*
 * Plays a death sequence when Action is called: after playDeathFXDelay it instantiates deathFX at
 * FXRoot. When isDestroySelf is set, it also plays an explosion sound for the main player and
 * removes the object after destroyDelay. Networked objects are destroyed through Photon by their
 * owner; offline objects are destroyed locally.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using DraraVan;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeathReaction : MonoBehaviour
{
    [SerializeField]
    private Transform FXRoot;
    [SerializeField]
    private GameObject deathFX;
    [SerializeField]
    private float playDeathFXDelay;
    [SerializeField]
    private float destroyDelay;
    [SerializeField]
    private bool isDestroySelf = true;
    private PhotonView photonView;
    private MechInfo mechInfo;
    private Coroutine destroyCoroutine;

    private void Start()
    {
        if(FXRoot == null)
            FXRoot = transform;

        photonView = GetComponent<PhotonView>();
        mechInfo = GetComponent<MechInfo>();
    }
    public void Action()
    {
        if(deathFX != null)
        {
            StartCoroutine(SpawnDeathFX());
        }

        if(isDestroySelf)
        {
            if(mechInfo != null && mechInfo.IsMainPlayer)
                MasterAudio.PlaySound3DAtVector3AndForget("VehicleExplosion", transform.position);

            destroyCoroutine = StartCoroutine(DelayDestroy(destroyDelay));
        }
    }

    /// <summary>
    /// Only affects later calls to Action; a destroy that is already scheduled still runs.
    /// </summary>
    public void SetDestroySelf(bool destroy)
    {
        isDestroySelf = destroy;
    }

    void OnDestroy()
    {
        //Stop the coroutine
        if(destroyCoroutine != null)
            StopCoroutine(destroyCoroutine);
    }

    private IEnumerator DelayDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);

        //turnon audiolistener for the main camera.
        if(mechInfo != null && mechInfo.IsMainPlayer)
            Camera.main.GetComponent<AudioListener>().enabled = true;

        //If there is photonView, means is online, so handle the destroy properly
        if(photonView != null)
        {
            // On a client that does not own the view, nothing is destroyed here;
            // PhotonNetwork.Destroy on the owner removes the object across the network.
            if(photonView.isMine)
            {
                PhotonNetwork.Destroy(photonView);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Runs on this object, so if the object is destroyed before playDeathFXDelay ends, the FX
    /// never spawns; the spawned FX has no parent and outlives the object.
    /// </summary>
    private IEnumerator SpawnDeathFX()
    {
        yield return new WaitForSeconds(playDeathFXDelay);

        Instantiate(deathFX, FXRoot.position, Quaternion.identity);
    }

}
