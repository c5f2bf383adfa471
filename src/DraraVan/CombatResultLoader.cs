using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraraVan
{
    /// <summary>
    /// The start of Exobot_Combat_Result, where a match that ends normally goes: as after an early
    /// leave, the login scene loads the data again and takes the signed-in player on to the hangar,
    /// where the match's result is shown.
    /// </summary>
    public class CombatResultLoader : MonoBehaviour
    {
        private void Start()
        {
            SceneManager.LoadScene("Exobot_Login");
        }
    }
}
