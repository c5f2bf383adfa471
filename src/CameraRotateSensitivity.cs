/*
 * Keeps a slider and a PlayerPrefs float in step: the slider loads the saved sensitivity, 0.5 if
 * none is saved, and each reported value is saved back.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class CameraRotateSensitivity : MonoBehaviour
{
    private string dataKey = "CameraRotateSensitivity";
    private Slider slider;

    private void Awake()
    {
        this.slider = GetComponent<Slider>();
        this.slider.value = PlayerPrefs.GetFloat(dataKey, 0.5f);
    }

    public void OnSensitivityChanged(float value)
    {
        PlayerPrefs.SetFloat(dataKey, value);
    }
}
