/*
 * Group header for the craft list; it sets its icon and title and turns itself on when filled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftItemType : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text nameText;
    public void Init(Sprite sprite, string name)
    {
        this.icon.sprite = sprite;
        this.nameText.text = name;
        base.gameObject.SetActive(true);
    }
}
