/*
 * Shows a promo title with a countdown that Update reduces by frame time and closes at zero or
 * below. Times are shown as days, hours and minutes, and anything under a minute reads "< 1M".
 * Because Update runs only while the object is active, closing the promo also stops the countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class VehiclePromo : MonoBehaviour
{
	[SerializeField] private Text promoTitle;
	[SerializeField] private Text promoTime;

	public System.TimeSpan PromoTime { get; private set; }
	private string strTime;
	private double promoTimeLeft;
	private string strOneMinLeft = "< 1M";

	public void Init(string title, double time)
	{
		promoTitle.text = title;
		promoTime.text = GetTimeString(time);
		promoTimeLeft = time;
		gameObject.SetActive(true);
	}

	public void ClosePromo()
	{
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if(promoTimeLeft <= 0)
        {
			ClosePromo();
		}
		else
        {
			promoTimeLeft -= Time.deltaTime;
			promoTime.text = GetTimeString(promoTimeLeft);
		}
	}

	private string GetTimeString(double seconds)
    {
		// PromoTime is refreshed on every format, so it holds the last time shown.
		PromoTime = System.TimeSpan.FromSeconds(seconds);
		strTime = string.Empty;

		if ((int)PromoTime.TotalMinutes < 1)
		{
			return strOneMinLeft;
		}

		// Units that are zero are left out, seconds are dropped, and each unit ends with a space;
		// for example 90061 seconds gives "1D 1H 1M " and 3600 gives "1H ".
		int time = PromoTime.Days;
		if (time > 0)
		{
			strTime += string.Format("{0}D ", time.ToString());
		}

		time = PromoTime.Hours;
		if (time > 0)
		{
			strTime += string.Format("{0}H ", time.ToString());
		}

		time = PromoTime.Minutes;
		if (time > 0)
		{
			strTime += string.Format("{0}M ", time.ToString());
		}

		return strTime;
	}
}
