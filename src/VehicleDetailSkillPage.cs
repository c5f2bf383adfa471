/*
 * Lists a vehicle skill's stats as pooled SkillInfo rows, followed by a cooldown row, and shows
 * the skill's name, icon and localised description. Stats come through reflection: for each skill
 * data, a type named after its script name plus "FilteredInfo" is instantiated and its
 * GetSkillStats method invoked. A shared index counts the rows filled across all skill datas.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mech.Data;
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public class VehicleDetailSkillPage : MonoBehaviour
{
    [SerializeField]
    private GameObject skillPrefab;
    [SerializeField]
    private Transform skillRoot;
    [SerializeField]
    private Transform descTransform;
    [SerializeField]
    private Image skillIcon;
    [SerializeField]
    private Text skillName;
    [SerializeField]
    private Text skillDesc;

    private List<SkillInfo> skillInfoList = new List<SkillInfo>();

    private Type type;
    private MethodInfo info;
    private object classInstance;
    private object[] parametersArray;
    private GameObject skillInfoObj;
    private VehicleSkillSettins settings;
    private Sprite propertySprite;

    private string strScriptFormat = "{0}FilteredInfo";

    private string scriptName;
    private int index;

    public void Init(VehicleSkillSettins skillSettings)
    {
        // The same settings object means the rows are already filled, so the page is only shown
        // again.
        if (settings == skillSettings)
        {
            gameObject.SetActive(true);
            return;
        }

        for (int i = 0; i < skillInfoList.Count; i++)
        {
            skillInfoList[i].gameObject.SetActive(false);
        }

        settings = skillSettings;
        skillName.text = settings.SkillName.ToUpper();
        skillIcon.sprite = settings.Icon;

        // Reset here and advanced by CreateSkillList; after the loop it points at the first unused
        // row, which takes the cooldown entry.
        index = 0;
        for (int i = 0; i < settings.SkillDatas.Length; i++)
        {
            CreateSkillList(SkillFilteredInfo(settings.SkillDatas[i]));
        }
        
        // Makes sure a row exists for the cooldown: with 3 stat rows filled and a pool of 3, a
        // fourth row is created.
        if (index >= skillInfoList.Count)
        {
            CreateSkillInfo();
        }

        propertySprite = UIController.Instance.GetAttachmentPropertyIcon("cooldown");
        skillInfoList[index].Init("COOL DOWN TIME", settings.Cooldown, "s", false, propertySprite);

        skillDesc.text = SkillDescLocalization.GetLocalization(settings.SkillName);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// A script name "Dash" would resolve to a type "DashFilteredInfo". Type.GetType returns null
    /// when no such type is found, and the GetMethod call on it then throws. CreateInstance needs a
    /// public parameterless constructor.
    /// </summary>
    private SkillStat[] SkillFilteredInfo(SkillDataSettings settings)
    {
        scriptName = string.Format(strScriptFormat, settings.SkillScriptName);
        type = System.Type.GetType(scriptName);
        info = type.GetMethod("GetSkillStats");
        classInstance = Activator.CreateInstance(type, null);
        parametersArray = new object[] { settings };

        return (SkillStat[])info.Invoke(classInstance, parametersArray);
    }

    private void CreateSkillList(SkillStat[] properties)
    {
        // A null result adds no rows and leaves index unchanged.
        if (properties == null)
        {
            return;
        }

        for (int i = 0; i < properties.Length; i++)
        {
            if (index >= skillInfoList.Count)
            {
                CreateSkillInfo();
            }

            skillInfoList[index].Init(properties[i].Name, properties[i].Value, properties[i].Unit, properties[i].AddPositiveSymbol, properties[i].Icon);
            index++;
        }
    }

    private void CreateSkillInfo()
    {
        skillInfoObj = GameObject.Instantiate(skillPrefab, skillRoot);
        skillInfoObj.transform.localScale = Vector3.one;
        // Each new row takes the description's sibling index, which pushes the description down so
        // it stays after every row.
        skillInfoObj.transform.SetSiblingIndex(descTransform.GetSiblingIndex());
        skillInfoList.Add(skillInfoObj.GetComponent<SkillInfo>());            
    }
}
