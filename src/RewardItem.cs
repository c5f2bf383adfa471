using UnityEngine;

/// <summary>
/// An item id and amount. The league table asset holds them too (LeagueData.Rewards), so the
/// properties keep their values in a serialized field.
/// </summary>
[System.Serializable]
public struct RewardData
{
    [field: SerializeField]
    public int Id { get; private set; }
    [field: SerializeField]
    public int Amount { get; private set; }

    public RewardData(int id, int amount)
    {
        Id = id;
        Amount = amount;
    }
}

/// <summary>
/// A reward row. The chance marker shows only for a drop probability strictly between 0 and 1.
/// </summary>
public class RewardItem : MonoBehaviour
{
    [SerializeField]
    private MaterialItem materialItem;
    [SerializeField]
    private GameObject chanceObj;

    public void Init(int id, int amount, float percent)
    {
        CheckChance(percent);
        materialItem.InitRequire(id, amount);
        gameObject.SetActive(true);
    }

    void CheckChance(float percent)
    {
        if (percent > 0 && percent < 1f)
            chanceObj.SetActive(true);
        else
            chanceObj.SetActive(false);
    }
}
