/*
 * Fills one bonus row with an icon and a signed value. In multi-row mode its TweenPos slides the
 * row up one 64-unit slot, and each finish callback moves it to the next slot, so the rows cycle
 * in a loop.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnhancedInfo : MonoBehaviour
{
	[SerializeField]
	private TweenPos tweenPos;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text valueText;

	private int curIndex;

	private int maxIndex;

	private string strFormat = "+{0}";

	private void Start()
	{
		tweenPos.OnFinished.AddListener(OnFinishedCB);
	}

	public void SetupsingleInfo(string type, float value)
	{
		tweenPos.enabled = false;
		icon.sprite = UIController.Instance.GetAttachmentPropertyIcon(type.ToLower());
		// Positive values get a plus sign, so 12 shows as +12; any other value prints as it is, so
		// -0.4 shows as -0.4.
		if (value > 0f)
		{
			valueText.text = string.Format(strFormat, value.ToString());
		}
		else
		{
			valueText.text = value.ToString();
		}
		// The tween is disabled above, so the single row stays fixed at the origin.
		base.transform.localPosition = Vector3.zero;
		base.gameObject.SetActive(true);
	}

	public void SetupMostInfo(string type, float value, int index, int maxIndex)
	{
		tweenPos.enabled = true;
		icon.sprite = UIController.Instance.GetAttachmentPropertyIcon(type.ToLower());
		if (value > 0f)
		{
			valueText.text = string.Format(strFormat, value.ToString());
		}
		else
		{
			valueText.text = value.ToString();
		}
		curIndex = index;
		this.maxIndex = maxIndex;
		SetFromTo();
		base.gameObject.SetActive(true);
	}

	private void SetFromTo()
	{
		Vector3 from = new Vector3(0f, curIndex * -64, 0f);
		tweenPos.from = from;
		tweenPos.to = new Vector3(0f, (curIndex - 1) * -64, 0f);
		tweenPos.ResetToBeginning();
		base.transform.localPosition = from;
	}

	private void OnFinishedCB()
	{
		// Rows step upward and wrap below 0 to maxIndex. With maxIndex 2, row 0 tweens from y 0 to
		// 64, then restarts at slot 2, moving from -128 to -64.
		curIndex--;
		if (curIndex < 0)
		{
			curIndex = maxIndex;
		}
		SetFromTo();
		tweenPos.PlayForward();
	}
}
