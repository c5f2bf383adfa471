/*
 * Creates one floating label per player under a display root, and tints its name text and arrow by
 * team. It also gives the label's ConvertToScreenUI component a canvas and a world target to
 * follow. Each Add call makes a new instance; nothing here reuses or removes labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class PlayerInfoControl : MonoBehaviour
    {
        [SerializeField]
        private RectTransform displayRoot;

        [SerializeField]
        private GameObject infoPrefab;

        [SerializeField]
        private Color teammateColor = Color.white;
        [SerializeField]
        private Color opponentColor = Color.white;

        /// <summary>
        /// Both paths are relative to the prefab root, so Add needs the prefab to have these
        /// children with a Text and an Image component.
        /// </summary>
        private readonly string infoNameUIPath = "UI Component/Name";
        private readonly string infoArrowUIPath = "UI Component/Arrow";

        public void Add(bool isTeammate, string playerName, RectTransform mainCanvasRect,Transform followTarget)
        {
            var newInfo = Instantiate(infoPrefab);

            var newInfoTransform = newInfo.transform;
            // Scale is set back to one after reparenting, because parenting under a scaled canvas
            // can change the local scale.
            newInfoTransform.SetParent(displayRoot);
            newInfoTransform.position = Vector3.zero;
            newInfoTransform.localScale = Vector3.one;

            var nameUI = newInfoTransform.Find(infoNameUIPath).GetComponent<Text>();
            nameUI.text = playerName;
            nameUI.color = isTeammate ? teammateColor : opponentColor;

            var arrow = newInfoTransform.Find(infoArrowUIPath).GetComponent<Image>();
            arrow.color = isTeammate ? teammateColor : opponentColor;

            var converter = newInfo.GetComponent<ConvertToScreenUI>();
            converter.CanvasRect = mainCanvasRect;
            converter.Target = followTarget;
            converter.Display(true);
        }
    }
}
