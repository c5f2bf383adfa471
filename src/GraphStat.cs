/*
 * Fills a stat row with a title and a graph sprite, then makes the row visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphStat : MonoBehaviour {

	[SerializeField] private Text titleText;
	[SerializeField] private Image graphImage;

	public void SetStatInfo(string title, Sprite graph)
	{
		titleText.text = title;
		graphImage.sprite = graph;

		gameObject.SetActive(true);
	}
}
