/*
 * Creates a copy of an attachment's data for attachmentId. It loads bundle
 * attachments_data/attachment_N asynchronously, or reads attachment_N from AttachmentDataCache,
 * which LoadDataToCache must have filled first.
 */
using Mech.Data;
using UnityEngine;

namespace Util {
    public class EquippableAttachmentDataAssetCreateRequest : ExoAssetCreateRequest<EquippableAttachment> {
        public EquippableAttachmentDataAssetCreateRequest (int attachmentId, bool isLoadFromBundle = true) {
            string bundleName = "attachment_" + attachmentId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "attachments_data"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.AttachmentDataCache[bundleName]);
        }
    }
}
