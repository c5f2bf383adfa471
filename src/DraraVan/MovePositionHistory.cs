/*
 * Samples a target's position into a table keyed by tick, where a tick is a fixed slice of Photon
 * network time since StartRecord, and looks positions up again by network time. FixedUpdate writes
 * one entry per new tick and fills skipped ticks by linear interpolation. GetPosition maps a time
 * to its tick and returns the stored position, the latest one for a future time, or zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraraVan
{
    public class MovePositionHistory : MonoBehaviour
    {
        public Transform RecordTarget;
        private Dictionary<int, Vector3> positionHistory = new Dictionary<int, Vector3>(ExobotComparers.Integer);
        private bool isRecord;

        private float interval = 0.1f;
        private double startRecordTime;

        private int lastTick;
        private int tick; // calculated according to game time
        private int tickDiff;
        private int compensatingSection;
        private int compensatingTick;

        public void StartRecord(float interval = 0.1f)
        {
            if(RecordTarget == null)
            {
                Debug.LogWarning("There is no record target.");
                return;
            }

            // Stored inverted as ticks per second: the default 0.1 s gives 10, so 0.35 s after
            // start falls in tick 3.
            this.interval = 1.0f / interval;
            positionHistory.Clear();
            lastTick = 0;
            isRecord = true;
            startRecordTime = PhotonNetwork.time;
        }

        public void StopRecord()
        {
            isRecord = false;
        }

        private void FixedUpdate()
        {
            if(!isRecord)
                return;

            tick = Mathf.FloorToInt((float)(PhotonNetwork.time - startRecordTime) * interval);

            tickDiff = tick - lastTick;

            // Ticks skipped between FixedUpdates are filled in: with lastTick 3 and tick 6, ticks
            // 4 and 5 get points 1/3 and 2/3 of the way from the tick 3 position to the current
            // one.
            if(tickDiff > 1)
            {
                compensatingSection = 1;

                compensatingTick = lastTick + 1;

                while (compensatingTick < tick)
                {
                    if(positionHistory.ContainsKey(lastTick))
                    {
                        var pos = positionHistory[lastTick] + (RecordTarget.position - positionHistory[lastTick]) * ((float)compensatingSection / tickDiff);
                        positionHistory[compensatingTick] = pos;
                        compensatingSection++;
                    }
                    else
                    {
                        positionHistory[compensatingTick] = RecordTarget.position;
                    }

                    compensatingTick++;
                }
            }

            // Only the first sample of a tick is kept, and lastTick advances only then.
            if (!positionHistory.ContainsKey(tick))
            {
                positionHistory[tick] = RecordTarget.position;
                lastTick = tick;
            }
        }

        public Vector3 GetPosition(double time)
        {
            // Returns zero when not recording, and also further down when no entry matches the
            // time.
            if (!isRecord)
                return Vector3.zero;

            // Uses the same time-to-tick mapping as FixedUpdate, so lookups land on the keys it
            // wrote.
            int timeIndex = Mathf.FloorToInt((float)(time - startRecordTime) * interval);

            if (positionHistory.Count > 0)
            {
                if(positionHistory.ContainsKey(timeIndex))
                {
                    return positionHistory[timeIndex];
                }
                else if(timeIndex > lastTick && positionHistory.ContainsKey(lastTick))
                {
                    Debug.Log("the requested tick is newer than history, returning last tick position");
                    return positionHistory[lastTick];
                }
                else
                {
                    Debug.LogError("missing position history from tick: " + timeIndex);
                }
            }

            if(RecordTarget == null)
            {
                Debug.LogError("missing record target");
            }

            return Vector3.zero;
        }

        void OnDestroy()
        {
            StopRecord();
            positionHistory.Clear();
            positionHistory = null;
        }

        void DrawHistoryPosition(Vector3 pos, Color clr)
        {
            Debug.DrawLine(pos, transform.position, clr, 2.0f);
            Debug.DrawLine(pos, pos + Vector3.up, clr, 2.0f);
        }
    }
}
