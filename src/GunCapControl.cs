using Mech.Data;
using UnityEngine;

/// <summary>
/// Gun cap gauge of the top bar, shown on the hangar screen: the energy the equipped weapons use
/// against the MaxEnergy of the vehicle being edited, and a ready mark while a weapon waits to be
/// dropped on the parts layout.
/// </summary>
public class GunCapControl : MonoBehaviour
{
    [SerializeField]
    private ProgressBarAnimation gunCapBar;
    [SerializeField]
    private GameObject readyObj;

    private bool isInitialized;

    /// <summary>
    /// Shows energy against the vehicle's MaxEnergy; the bar turns to its out-of-range colour when
    /// energy is above it. isReady shows the ready mark, which every call sets or clears. The first
    /// call sets the bar at once, later calls animate from the value shown.
    /// </summary>
    public void SetGunCapReady(int energy, bool isReady)
    {
        int max = GetMaxEnergy();
        bool outOfRange = energy > max;

        if (!isInitialized)
        {
            gunCapBar.InitProgressValue(energy, max, outOfRange);
            isInitialized = true;
        }
        else
        {
            gunCapBar.SetNewProgressValue(energy, max, outOfRange);
        }

        if (readyObj != null)
        {
            readyObj.SetActive(isReady);
        }
    }

    /// <summary>
    /// Reads the MaxEnergy of the vehicle selected in UIController, truncated as MechStatCalculator
    /// does. It is 0 until the vehicle's enhancements have been calculated, or when no vehicle is
    /// selected.
    /// </summary>
    private int GetMaxEnergy()
    {
        if (GameMain.Instance == null || UIController.Instance == null)
        {
            return 0;
        }

        PlayerMech mech;
        if (!GameMain.Instance.Player.Mechs.TryGetValue(UIController.Instance.VehicleId, out mech))
        {
            return 0;
        }

        return (int)mech.Vehicle.EnhancedProperty.MaxEnergy.FinalValue;
    }
}
