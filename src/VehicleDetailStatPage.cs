/*
 * Shows a mech's level, speed, durability and damage, plus one row for each stat boost that
 * applies. Init does nothing but show the page when it gets the same mech as last time. Clear
 * forgets the mech, so the next Init recomputes everything, and it hides all boost rows. Boost
 * rows are pooled in boostList: they are created from the prefab only when more are needed, and
 * reused by index afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;

public class VehicleDetailStatPage : MonoBehaviour
{
	[SerializeField] private GameObject boostTitle;
	[SerializeField] private GameObject boostPrefab;
	[SerializeField] private Transform boostRoot;
	[SerializeField] private Text levelText;
	[SerializeField] private Text speedText;
	[SerializeField] private Text maxSpeedText;
	[SerializeField] private Text durablityText;
	[SerializeField] private Text totalDamageText;

	/// <summary>
	/// Pool of boost rows, filled from index 0 on each build; it grows but never shrinks.
	/// </summary>
	private List<BoostStat> boostList = new List<BoostStat>();
	private GameObject boostObj;
	private PlayerMech mech;

	private string levelFormat = "{0}/{1}";

	public void Init(PlayerMech playerMech)
	{
        // Comparing references skips recomputing for the same mech; Clear sets mech to null so a
        // later Init always refreshes.
        if (mech == playerMech)
        {
            gameObject.SetActive(true);
            return;
        }

		mech = playerMech;

		// Runs before the stat reads below, so they read the mech as it is after this call.
		mech.CalculateVehicleEnhancements();

		levelText.text = string.Format(levelFormat, mech.Vehicle.Level.ToString(), mech.Vehicle.MaxLevel.ToString());
		speedText.text = MechStatCalculator.Instance.GetVehicleSpeed(mech).ToString();
		maxSpeedText.text = mech.Vehicle.MaxSpeed.Value.ToString();
		// The final max armor is truncated to int, then attachment armor is added; for example
		// 120.7 and 30 give 150.
		durablityText.text = (((int)mech.Vehicle.EnhancedProperty.MaxArmor.FinalValue) + MechStatCalculator.Instance.GetMechAttachmentArmor(mech)).ToString();
		totalDamageText.text = MechStatCalculator.Instance.GetMechDamage(mech).ToString();

		CreateBoostList();
		gameObject.SetActive(true);
	}

	public void Clear()
	{
		mech = null;

		for (int i = 0; i < boostList.Count; ++i)
		{
			boostList[i].gameObject.SetActive(false);
		}
	}

	private void CreateBoostList()
	{
		// num counts rows used so far; each applying boost takes row num and creates a new row
		// only when num has reached the pool size.
		int num = 0;
		int boost = MechStatCalculator.Instance.GetTotalSpeedAddition(mech);

		if (boost > 0)
		{
			if (num >= boostList.Count)
            {
				CreateBoost();
            }

			boostList[num++].Init("VEHICLE SPEED", boost);
		}

		boost = MechStatCalculator.Instance.GetTotalArmorAddition(mech);

		if (boost > 0)
        {
			if (num >= boostList.Count)
            {
				CreateBoost();
            }

			boostList[num++].Init("ARMOR", boost);
		}
			
		boost = MechStatCalculator.Instance.GetTotalDamageAddition(mech);

		if (boost > 0)
        {
			if (num >= boostList.Count)
            {
				CreateBoost();
            }

			boostList[num++].Init("ATTACK", boost);
		}

		boost = MechStatCalculator.Instance.GetTotalAmmoAddition(mech);

		if (boost > 0)
        {
			if (num >= boostList.Count)
            {
				CreateBoost();
            }

			boostList[num++].Init("AMMO", boost);
		}

		boost = MechStatCalculator.Instance.GetTotalReloadAddition(mech);

		// Reload checks for nonzero rather than positive, so a negative reload value also gets a
		// row.
		if (boost != 0)
        {
			if (num >= boostList.Count)
            {
				CreateBoost();
            }

			boostList[num++].Init("RELOAD", boost);
		}

		// The section title appears only when at least one boost row was filled.
		boostTitle.gameObject.SetActive(num > 0);
	}

	private void CreateBoost()
	{
		boostObj = Instantiate(boostPrefab, boostRoot);
		// Forces a unit local scale on the new row under boostRoot, whatever scale the prefab has.
		boostObj.transform.localScale = Vector3.one;
		BoostStat stat = boostObj.GetComponent<BoostStat>();
        boostList.Add(stat);
	}
}
