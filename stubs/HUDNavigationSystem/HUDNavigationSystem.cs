// Stand-in for HUD Navigation System (SickscoreGames.HUDNavigationSystem): the system (player camera and
// controller, current target) and its elements. An element that is on registers with the system and
// then gets its indicator (name text, on-screen and off-screen icons, life bar) under the system's
// object; nothing is drawn, so the parts keep what the code sets.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SickscoreGames.HUDNavigationSystem
{
    public class HUDNavigationSystem : MonoBehaviour
    {
        /// <summary>The system of the loaded scene (set in Awake).</summary>
        public static HUDNavigationSystem Instance { get; private set; }

        public Camera PlayerCamera;
        public Transform PlayerController;
        [NonSerialized] public GameObject CurrentTarget;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Instance, this)) Instance = null;
        }
    }

    public class HUDNavigationElement : MonoBehaviour
    {
        [SerializeField] bool isActive = true;
        [NonSerialized] GameObject indicator;

        /// <summary>Null until the element has registered with the system (the first frame it is on while a system exists).</summary>
        [field: NonSerialized] public Text IndicatorName { get; private set; }
        [field: NonSerialized] public HNSIndicatorIcon IndicatorIcon { get; private set; }
        [field: NonSerialized] public HNSIndicatorIcon OffscreenIndicatorIcon { get; private set; }
        [field: NonSerialized] public HNSLifeBar LifeBar { get; private set; }

        /// <summary>Whether the element is shown on the HUD: its indicator is active only while this is true and the element is on.</summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; ShowIndicator(); }
        }

        void Update()
        {
            if (indicator != null || HUDNavigationSystem.Instance == null) return;
            indicator = new GameObject(name + " Indicator", typeof(RectTransform));
            indicator.transform.SetParent(HUDNavigationSystem.Instance.transform, false);
            IndicatorName = Part("Name").AddComponent<Text>();
            IndicatorIcon = Part("Icon").AddComponent<HNSIndicatorIcon>();
            OffscreenIndicatorIcon = Part("Offscreen Icon").AddComponent<HNSIndicatorIcon>();
            LifeBar = Part("Life Bar").AddComponent<HNSLifeBar>();
            ShowIndicator();
        }

        GameObject Part(string partName)
        {
            var go = new GameObject(partName, typeof(RectTransform));
            go.transform.SetParent(indicator.transform, false);
            return go;
        }

        void OnEnable()
        {
            ShowIndicator();
        }

        void OnDisable()
        {
            ShowIndicator();
        }

        void OnDestroy()
        {
            if (indicator != null) Destroy(indicator);
        }

        void ShowIndicator()
        {
            if (indicator != null) indicator.SetActive(isActive && isActiveAndEnabled);
        }
    }

    /// <summary>An indicator icon; IconColor tints it.</summary>
    public class HNSIndicatorIcon : MonoBehaviour
    {
        public Color IconColor { get; set; } = Color.white;
    }

    /// <summary>The life bar of an indicator.</summary>
    public class HNSLifeBar : MonoBehaviour
    {
        /// <summary>The fill shown: nothing is drawn here.</summary>
        public void SetProgress(float progress)
        {
        }
    }
}
