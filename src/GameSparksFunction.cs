/*
 * Sends a GameSparks device authentication request under the given display name and logs the
 * outcome.
 */
using GameSparks.Api.Requests;
using UnityEngine;

public class GameSparksFunction : MonoBehaviour
{
    public void DeviceAuthentication(string displayName = "Pilot001")
    {
        new DeviceAuthenticationRequest()
            .SetDisplayName(displayName)
            .Send((response) => {
                // Runs when the response arrives; on success it logs the script data, the user ID
                // and the new-player flag, and stores nothing.
                if (!response.HasErrors)
                {
                    Debug.Log(response.ScriptData.JSON);
                    Debug.Log("userID:" + response.UserId);
                    Debug.Log("newPlayer:" + response.NewPlayer);
                    Debug.Log("Device Authenticated...");
                }
                else
                {
                    Debug.Log("Error Authenticating Device...");
                }
            });
    }
}
