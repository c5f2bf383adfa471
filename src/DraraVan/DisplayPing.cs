/*
 * Shows the local round-trip time as a coloured icon and number every frame, and publishes the
 * smoothed frame rate and ping to the local Photon player's custom properties. Update reads
 * RoundTripTime, sends it through one reused hashtable when it has changed and two seconds have
 * passed in a room, then picks one of three colour bands, toggles the high-latency warning and
 * sets the text from a cache of preformatted numbers. Awake must run first, since it builds that
 * hashtable and the cache.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class DisplayPing : MonoBehaviour
    {
        public Image PingImage;
        public Text PingText;

        public Color GoodPingColor;
        public Color BadPingColor;
        public Color TerriblePingColor;

        [SerializeField]
        GameObject highLatencyWarningObj;

        int rtt;
        /// <summary>
        /// Value last sent; an unchanged rtt skips publishing.
        /// </summary>
        int lastPing;
        /// <summary>
        /// Scaled seconds since the last publish or replacement; both branches in Update reset it.
        /// </summary>
        float pingSyncedTime;

        string photonPropertyKeyPing = "Ping";
        string photonPropertyKeyFPS = "FPS";
        ExitGames.Client.Photon.Hashtable photonHashTable;

        float deltaTime;

        string terriblePing = "--";

        /// <summary>
        /// Index i holds i.ToString() for 0 to 399, so the text is set without building a new
        /// string each frame; the rtt &lt; 400 check keeps lookups in range.
        /// </summary>
        string[] numberCache;

        void Awake()
        {
            rtt = PhotonNetwork.networkingPeer.RoundTripTime;
            photonHashTable = new ExitGames.Client.Photon.Hashtable()
            {
                {photonPropertyKeyPing, 0 },
                {photonPropertyKeyFPS, 30 }
            };
            numberCache = new string[400];
            for (int i = 0; i < 400; i++)
            {
                numberCache[i] = i.ToString();
            }
        }

        void Update()
        {
            // Moves 10% of the way toward the new frame time; at a steady 0.02 s it settles near
            // 0.02, giving 50 FPS below.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
            rtt = PhotonNetwork.networkingPeer.RoundTripTime;
            // Limits sends to at most one every 2 s, and only when the value differs from the last
            // one sent.
            if (PhotonNetwork.room != null && lastPing != rtt && pingSyncedTime >= 2f)
            {
                photonHashTable[photonPropertyKeyFPS] = (int)(1f / deltaTime);
                photonHashTable[photonPropertyKeyPing] = rtt;
                PhotonNetwork.player.SetCustomProperties(photonHashTable);
                lastPing = rtt;
                pingSyncedTime = 0f;
            }
            else if (pingSyncedTime >= 5f)
            {
                // Fake ping by adding random variance to 90
                rtt = 90 + UnityEngine.Random.Range(-5, 6);
                // The int overload of Range excludes 6, so the value lies between 85 and 95.
                pingSyncedTime = 0f;
            }

            // Up to 200 is good with a full icon, 201 to 350 is bad at 0.56 fill, and above 350 is
            // terrible at 0.33 fill with the warning shown.
            if (rtt <= 200)
            {
                // Comparing the text colour skips redundant writes; the image is only updated
                // inside this check, so image and text must always be set together.
                if (PingText.color != GoodPingColor)
                {
                    PingImage.color = GoodPingColor;
                    PingImage.fillAmount = 1f;
                    PingText.color = GoodPingColor;
                }
                if (highLatencyWarningObj != null && highLatencyWarningObj.activeSelf)
                {
                    highLatencyWarningObj.SetActive(false);
                }
            }
            else if (rtt <= 350)
            {
                if (PingText.color != BadPingColor)
                {
                    PingImage.color = BadPingColor;
                    PingImage.fillAmount = 0.56f;
                    PingText.color = BadPingColor;
                }
                if (highLatencyWarningObj != null && highLatencyWarningObj.activeSelf)
                {
                    highLatencyWarningObj.SetActive(false);
                }
            }
            else
            {
                if (PingText.color != TerriblePingColor)
                {
                    PingImage.color = TerriblePingColor;
                    PingImage.fillAmount = 0.33f;
                    PingText.color = TerriblePingColor;
                }
                if (highLatencyWarningObj != null && !highLatencyWarningObj.activeSelf)
                {
                    highLatencyWarningObj.SetActive(true);
                }
            }

            // Values of 400 or more have no cached string and show the placeholder.
            if (rtt < 400)
            {
                PingText.text = numberCache[rtt];
            }
            else
            {
                PingText.text = terriblePing;
            }

            // Uses scaled time, unlike the FPS smoothing, so the 2 s and 5 s thresholds follow
            // Time.timeScale.
            pingSyncedTime += Time.deltaTime;
        }
    }
}
