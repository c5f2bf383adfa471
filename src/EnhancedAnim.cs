/*
 * Shows an EnhancedValue's bonuses as rows built from infoPrefab, which are pooled in infoList and
 * reused across calls. Each call hides every row, collects the bonuses that apply, and sets up one
 * row per bonus. Two or more bonuses get indexed, cycling rows; a single bonus gets one static
 * row.
 */
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

public class EnhancedAnim : MonoBehaviour
{
	public struct Enhanced
	{
		public readonly string Type;

		public readonly float Value;

		public Enhanced(string type, float value)
		{
			Type = type;
			Value = value;
		}
	}

	[SerializeField]
	private GameObject infoPrefab;

	private List<EnhancedInfo> infoList = new List<EnhancedInfo>();

	public void ShowEnhancedInfo(EnhancedValue value)
	{
		for (int i = 0; i < infoList.Count; i++)
		{
			infoList[i].gameObject.SetActive(false);
		}
		List<Enhanced> list = new List<Enhanced>();
		if (value.Armor > 0f)
		{
			list.Add(new Enhanced("armor", Mathf.Floor(value.Armor)));
		}
		if (value.Attack > 0f)
		{
			list.Add(new Enhanced("attack", value.Attack));
		}
		// Reload counts as a bonus only when it is negative, meaning a shorter reload, and it is
		// rounded to one decimal: -0.37 becomes -0.4. Armor above is floored, so 12.7 shows as 12.
		if (value.ReloadTime < 0f)
		{
			list.Add(new Enhanced("reload", (float)System.Math.Round(value.ReloadTime, 1)));
		}
		if (value.Ammo > 0)
		{
			list.Add(new Enhanced("ammo", value.Ammo));
		}
		// The slot limit passed to every row is the last index, so with three bonuses each row
		// gets maxIndex 2.
		if (list.Count > 1)
		{
			int maxIndex = list.Count - 1;
			for (int j = 0; j < list.Count; j++)
			{
				if (j >= infoList.Count)
				{
					CreateInfo();
				}
				infoList[j].SetupMostInfo(list[j].Type, list[j].Value, j, maxIndex);
			}
		}
		else
		{
			if (infoList.Count <= 0)
			{
				CreateInfo();
			}
			infoList[0].SetupsingleInfo(list[0].Type, list[0].Value);
		}
		base.gameObject.SetActive(true);
	}

	private void CreateInfo()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(infoPrefab, base.transform);
		gameObject.transform.localScale = Vector3.one;
		infoList.Add(gameObject.GetComponent<EnhancedInfo>());
	}
}
