/*
 * Formats one title and value stat row, optionally with an enhancement bonus, a unit suffix and an
 * icon looked up from the title. Each setter rebuilds the text in a shared StringBuilder, which
 * the unit overloads extend after the base call, and reactivates the row if it was hidden.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ItemDetailStat : MonoBehaviour {

	[SerializeField] private Text titleText;
	[SerializeField] private Text valueText;
	[SerializeField] private Image propertyIcon;

	private StringBuilder strBuilder = new StringBuilder();
	
	private string strEnhancePromptSymbol = "{0} [+{1}]";
	private string strEnhancePrompt = "{0} [{1}]";
	private string strMinMaxFormat = "{0} /{1}";

	public void SetIntStat(string title, int value, float enhanceValue = 0)
	{
		valueText.gameObject.SetActive(true);
		titleText.text = title;
		SetupPropertyIcon(title);

		strBuilder.Length = 0;

		if (enhanceValue != 0)
		{
			// The bonus is added to value truncated to int but printed in full: value 100 with 20
			// shows 120 [+20], with -5 shows 95 [-5], and with 2.7 shows 102 [+2.7].
			value += (int) enhanceValue;

			if (enhanceValue > 0)
			{
				strBuilder.AppendFormat(strEnhancePromptSymbol, value.ToString(), enhanceValue.ToString());
			}			
			else
			{
				strBuilder.AppendFormat(strEnhancePrompt, value.ToString(), enhanceValue.ToString());
			}
		}
		else
		{
			strBuilder.Append(value.ToString());
		}

		valueText.text = strBuilder.ToString();

		if (gameObject.activeInHierarchy == false)
			gameObject.SetActive(true);
	}

	/// <summary>
	/// Relies on strBuilder still holding the text the base overload built, so the unit goes after
	/// any bracket: value 50, unit s and bonus 5 give 55 [+5]s.
	/// </summary>
	public void SetIntStat(string title, int value, string strUnit, float enhanceValue = 0)
	{
		SetIntStat(title, value, enhanceValue);
		strBuilder.Append(strUnit);
		
		valueText.text = strBuilder.ToString();
	}

	public void SetFloatStat(string title, float value, float enhanceValue = 0)
	{
		valueText.gameObject.SetActive(true);
		titleText.text = title;
		SetupPropertyIcon(title);
		
		strBuilder.Length = 0;

		if (enhanceValue != 0)
		{
			value += enhanceValue;
			// Rounded to two decimals after the bonus is added, and the no-bonus branch rounds as
			// well.
			value = (float) System.Math.Round(value, 2);
			if (enhanceValue > 0)
				strBuilder.AppendFormat(strEnhancePromptSymbol, value.ToString(),
					enhanceValue.ToString());
			else
				strBuilder.AppendFormat(strEnhancePrompt, value.ToString(),
					enhanceValue.ToString());
		}
		else
		{
			value = (float) System.Math.Round(value, 2);
			strBuilder.Append(value.ToString());
		}

		valueText.text = strBuilder.ToString();

		if (gameObject.activeInHierarchy == false)
			gameObject.SetActive(true);
	}

	public void SetFloatStat(string title, float value, string strUnit, float enhanceValue = 0)
	{
		SetFloatStat(title, value, enhanceValue);
		strBuilder.Append(strUnit);
		
		valueText.text = strBuilder.ToString();
	}

	public void SetStringStat(string title, string content)
	{
		valueText.gameObject.SetActive(true);
		titleText.text = title;
		valueText.text = content.ToUpper();
		SetupPropertyIcon(title);

		if (gameObject.activeInHierarchy == false)
			gameObject.SetActive(true);
	}

	public void SetIntMinMax(string title, int min, int max)
	{
		valueText.gameObject.SetActive(true);
		strBuilder.Length = 0;
		titleText.text = title;
		valueText.text = strBuilder.AppendFormat(strMinMaxFormat, min.ToString(), max.ToString()).ToString();
		SetupPropertyIcon(title);

		if (gameObject.activeInHierarchy == false)
			gameObject.SetActive(true);
	}

	public void SetupPropertyIcon(string property)
	{
		// The icon key is the title in lower case, so ARMOR looks up armor.
		propertyIcon.sprite = UIController.Instance.GetAttachmentPropertyIcon(property.ToLower());
	}
}
