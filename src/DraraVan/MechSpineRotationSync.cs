/*
 * Keeps a mech's spine rotation in step across clients. The owner captures the rotation in
 * LateUpdate and sends it each serialize tick. Receivers slerp from their current rotation toward
 * the received one over one tick and write the result in LateUpdate, after animation.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace DraraVan
{
    public class MechSpineRotationSync : MonoBehaviour, IPunObservable
    {
        public float InterpolateLerpSpeed = 5f;

        public PhotonView UsingPhotonView;

        private Transform mTransform;
        private GameObject mGameObject;

        private Quaternion networkRotation;
        private Quaternion currentRotation;
        private Quaternion updatedRotation;

        float photonSerializeTick;


        private WaitForEndOfFrame waitEndOfFrame;

        private void Awake()
        {
            mTransform = transform;
            mGameObject = gameObject;
            // One serialize interval in seconds; for example, a send rate of 10 gives 0.1.
            photonSerializeTick = 1f / PhotonNetwork.sendRateOnSerialize;
            waitEndOfFrame = new WaitForEndOfFrame();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Inactive objects neither send nor read rotation data.
            if (!mGameObject.activeInHierarchy)
            {
                return;
            }

            if (UsingPhotonView.isMine && stream.isWriting)
            {
                stream.SendNext(currentRotation);
            }
            else if (stream.isReading)
            {
                var tempRotationData = stream.ReceiveNext();
                if (tempRotationData != null)
                {
                    // A null payload leaves the previous rotation, which is then animated toward
                    // again.
                    networkRotation = (Quaternion)tempRotationData;
                }

                StartCoroutine(UpdateRotation(networkRotation));
            }
        }

        private void LateUpdate()
        {
            // Captured every frame so the owner always sends the latest rotation.
            currentRotation = mTransform.rotation;

            if (UsingPhotonView.isMine)
            {
                return;
            }
     
            mTransform.rotation = updatedRotation;
        }


        private IEnumerator UpdateRotation(Quaternion rot)
        {
            var timePassthrough = 0f;
            var startRot = mTransform.rotation;

            while (timePassthrough <= photonSerializeTick)
            {
                // The fraction runs from 0 toward 1 as elapsed time approaches one tick, so the
                // spine reaches the target near the next packet.
                updatedRotation = Quaternion.Slerp(startRot, rot, timePassthrough / photonSerializeTick);

                timePassthrough += Time.deltaTime;
                yield return waitEndOfFrame;
            }
        }
    }
}
