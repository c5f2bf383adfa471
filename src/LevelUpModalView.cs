/*
 * Modal that lists the current stat values of one attachment or vehicle, each with its gain over
 * the previous level. ShowModal first closes every pooled row, then builds rows for an attachment
 * (found in InventoryParts by player part id) or a vehicle (found in Mechs). Each row goes through
 * CreateInfo, which reuses LevelUpInfo rows by index and instantiates new ones under root only
 * when the pool is too small. Each gain is Formula.Calculation at the current level minus the same
 * call at level - 1. Closing hides the panel and sets CheckLoginUpgrade on the lobby token
 * animation controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;

public class LevelUpModalView : ModalBackEvent {

    [SerializeField]
    private GameObject propertyPrefab;

    [SerializeField]
    private Transform root;

    [SerializeField]
    private Image partIcon, vehicleIcon;

    [SerializeField]
    private Button closeBtn;

    [SerializeField]
    private Text nameText, levelText;

    /// <summary>
    /// Row pool that only grows; rows are reused by position across showings.
    /// </summary>
    private List<LevelUpInfo> infoList = new List<LevelUpInfo>();

    private EquippableAttachment attachment;
    private PlayerMech vehicle;

    void Start() {
        closeBtn.onClick.AddListener(CloseModal);
    }

    public void ShowModal(int playerPartId, bool isAttachment) {
        // Every row is closed first, so rows not filled this time stay hidden; for example, a
        // vehicle with two stats shown after one with four leaves rows 2 and 3 closed.
        for (int i = 0; i < infoList.Count; i++) {
            infoList[i].Close();
        }

        if (isAttachment) {
            // An unknown id only logs a warning and returns before SetPanelStateInst, so the modal
            // is not shown.
            SetupAttachmentInfo(playerPartId);
        } else {
            SetupVehicleInfo(playerPartId);
        }

    }

    public override void BackEvent() {
        closeBtn.onClick.Invoke();
    }

    private void SetupAttachmentInfo(int playerPartId) {
        attachment = GameMain.Instance.Player.InventoryParts.Where(x => x.PlayerPartId == playerPartId).FirstOrDefault();

        if (attachment == null) {
            Debug.LogWarning("Invalid Attachment Part Id: " + playerPartId);
            return;
        }

        partIcon.transform.parent.gameObject.SetActive(true);
        vehicleIcon.gameObject.SetActive(false);

        partIcon.sprite = UIController.Instance.GetEquipmentSprite(attachment.Model);
        nameText.text = attachment.Name;
        levelText.text = attachment.Level.ToString();

        {
            int idx = 0;
            // The level row always shows a gain of exactly 1.
            CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("level"), "LEVEL", attachment.Level, 1);
            idx++;

            // Armor gain: for example, 120 at the current level against 100 at the previous level
            // shows 120 with +20.
            float prevLevelVal = Formula.Calculation(attachment.MaxArmor.FormulaId, attachment.Level - 1, attachment.MaxArmor.MaxLevel, attachment.MaxArmor.Max, attachment.MaxArmor.Min);
            float currLevelVal = Formula.Calculation(attachment.MaxArmor.FormulaId, attachment.Level, attachment.MaxArmor.MaxLevel, attachment.MaxArmor.Max, attachment.MaxArmor.Min);
            float increaseVal = currLevelVal - prevLevelVal;

            CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("armor"), "ARMOR", currLevelVal, increaseVal);
            idx++;

            //DPS Case
            WeaponAttachment weaponData = (WeaponAttachment)attachment;

            float prevDamageVal = Formula.Calculation(weaponData.Spec.Damage.FormulaId, attachment.Level - 1, weaponData.Spec.Damage.MaxLevel, weaponData.Spec.Damage.Max, weaponData.Spec.Damage.Min);
            float currDamageVal = Formula.Calculation(weaponData.Spec.Damage.FormulaId, attachment.Level, weaponData.Spec.Damage.MaxLevel, weaponData.Spec.Damage.Max, weaponData.Spec.Damage.Min);

            // Ammo, fire rate and reload time are the same for both levels, so only the damage
            // difference changes the attack value.
            float prevAttackVal = Formula.CalculationAttack(prevDamageVal, weaponData.Spec.MaxAmmo, weaponData.Spec.FireRate, weaponData.Spec.ReloadTime);
            float currAttackVal = Formula.CalculationAttack(currDamageVal, weaponData.Spec.MaxAmmo, weaponData.Spec.FireRate, weaponData.Spec.ReloadTime);

            increaseVal = currAttackVal - prevAttackVal;

            CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("attack"), "ATTACK", currAttackVal, increaseVal);
        }

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Show, true, false, false);
    }


    private void SetupVehicleInfo(int playerPartId) {
        // Checked first so an unknown id logs a warning instead of the dictionary indexer
        // throwing.
        if (GameMain.Instance.Player.Mechs.ContainsKey(playerPartId) == false) {
            Debug.LogWarning("Invalid Vehicle Part Id: " + playerPartId);
            return;
        }

        vehicle = GameMain.Instance.Player.Mechs[playerPartId];

        // The reverse of the attachment path: the part icon's parent container is hidden and the
        // vehicle icon is shown.
        partIcon.transform.parent.gameObject.SetActive(false);
        vehicleIcon.gameObject.SetActive(true);

        vehicleIcon.sprite = UIController.Instance.GetStorageIcon(vehicle.Vehicle.Id);
        nameText.text = vehicle.Vehicle.Name;
        levelText.text = vehicle.Vehicle.Level.ToString();

        {
            int idx = 0;
            CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("level"), "LEVEL", vehicle.Vehicle.Level, 1);
            idx++;

            float prevLevelVal = Formula.Calculation(vehicle.Vehicle.MaxArmor.FormulaId, vehicle.Vehicle.Level - 1, vehicle.Vehicle.MaxArmor.MaxLevel, vehicle.Vehicle.MaxArmor.Max, vehicle.Vehicle.MaxArmor.Min);
            float currLevelVal = Formula.Calculation(vehicle.Vehicle.MaxArmor.FormulaId, vehicle.Vehicle.Level, vehicle.Vehicle.MaxArmor.MaxLevel, vehicle.Vehicle.MaxArmor.Max, vehicle.Vehicle.MaxArmor.Min);
            float increaseVal = currLevelVal - prevLevelVal;

            CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("armor"), "ARMOR", currLevelVal, increaseVal);
            idx++;

            // Speed and max speed rows appear only when they increase, and idx advances only then,
            // so rows stay contiguous; if speed does not change, max speed takes index 2.
            prevLevelVal = Formula.Calculation(vehicle.Vehicle.Speed.FormulaId, vehicle.Vehicle.Level - 1, vehicle.Vehicle.Speed.MaxLevel, vehicle.Vehicle.Speed.Max, vehicle.Vehicle.Speed.Min);
            currLevelVal = Formula.Calculation(vehicle.Vehicle.Speed.FormulaId, vehicle.Vehicle.Level, vehicle.Vehicle.Speed.MaxLevel, vehicle.Vehicle.Speed.Max, vehicle.Vehicle.Speed.Min);
            increaseVal = currLevelVal - prevLevelVal;
            if (increaseVal > 0) {
                CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("speed"), "SPEED", currLevelVal, increaseVal);
                idx++;
            }


            prevLevelVal = Formula.Calculation(vehicle.Vehicle.MaxSpeed.FormulaId, vehicle.Vehicle.Level - 1, vehicle.Vehicle.MaxSpeed.MaxLevel, vehicle.Vehicle.MaxSpeed.Max, vehicle.Vehicle.MaxSpeed.Min);
            currLevelVal = Formula.Calculation(vehicle.Vehicle.MaxSpeed.FormulaId, vehicle.Vehicle.Level, vehicle.Vehicle.MaxSpeed.MaxLevel, vehicle.Vehicle.MaxSpeed.Max, vehicle.Vehicle.MaxSpeed.Min);
            increaseVal = currLevelVal - prevLevelVal;
            if (increaseVal > 0) {
                CreateInfo(idx, UIController.Instance.GetAttachmentPropertyIcon("max speed"), "MAX SPEED", currLevelVal, increaseVal);
                idx++;
            }
        }


        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Show, true, false, false);
    }

    private void CreateInfo(int index, Sprite icon, string title, float newValue, float increaseValue) {
        // Callers pass consecutive indices from 0, so index equals Count exactly when one more row
        // is needed.
        if (index >= infoList.Count) {
            GameObject obj = Instantiate(propertyPrefab, root);
            obj.transform.localScale = Vector3.one;

            LevelUpInfo info = obj.GetComponent<LevelUpInfo>();
            infoList.Add(info);
        }

        infoList[index].Init(icon, title, newValue, increaseValue);
    }

    private void CloseModal() {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Hide, true, false, false);
        // Sets CheckLoginUpgrade on LobbyTokenAnimControl after the panel is hidden.
        UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginUpgrade = true;
    }
}
