/*
 * Converts a time span into a gem reward by interpolating between per-minute, per-hour, per-day
 * and per-week reward amounts. Economy config can replace those amounts at runtime.
 */
using System;
using UnityEngine;
using DraroZo.Avatar;
using System.Collections.Generic;

namespace DraroZo.Avatar.Utils
{
    public static class GemUtils
    {
        /// <summary>
        /// These defaults are overwritten by UpdateConversionData when matching config entries
        /// arrive.
        /// </summary>
        private static int GEMS_PER_MIN = 1;
        private static int GEMS_PER_HOUR = 5;
        private static int GEMS_PER_DAY = 40;
        private static int GEMS_PER_WEEK = 180;

        /// <summary>
        /// The SEC_* values are constants, so using them before their declaration works. These
        /// rates are computed once at type initialization, for example 180 / 604800 ≈ 0.000298 gems
        /// per second for a week.
        /// </summary>
        private static float GEMS_PER_SEC_MIN = GEMS_PER_MIN / (float) SEC_PER_MIN;
        private static float GEMS_PER_SEC_HOUR = GEMS_PER_HOUR / (float) SEC_PER_HOUR;
        private static float GEMS_PER_SEC_DAY = GEMS_PER_DAY / (float)SEC_PER_DAY;
        private static float GEMS_PER_SEC_WEEK = GEMS_PER_WEEK / (float)SEC_PER_WEEK;

        private const int SEC_PER_MIN = 60;
        private const int SEC_PER_HOUR = 3600;
        private const int SEC_PER_DAY = 86400;
        private const int SEC_PER_WEEK = 604800;

        public static void UpdateConversionData(List<EconomyConfigData> economyData)
        {
            // A null or empty list leaves the current amounts unchanged, unknown ids are skipped,
            // and a later entry with the same id wins.
            if (economyData == null || economyData.Count == 0) { return; }

            for (int i = 0; i < economyData.Count; i++)
            {
                switch (economyData[i].EconomyId)
                {
                    case EconomyIdentifier.MINUTE_TO_GEMS:
                        GEMS_PER_MIN = economyData[i].Value;
                        break;

                    case EconomyIdentifier.HOUR_TO_GEMS:
                        GEMS_PER_HOUR = economyData[i].Value;
                        break;

                    case EconomyIdentifier.DAY_TO_GEMS:
                        GEMS_PER_DAY = economyData[i].Value;
                        break;

                    case EconomyIdentifier.WEEK_TO_GEMS:
                        GEMS_PER_WEEK = economyData[i].Value;
                        // The week rate is recomputed here because ConvertTimeToGems multiplies by
                        // it for spans of a week or longer.
                        GEMS_PER_SEC_WEEK = GEMS_PER_WEEK / (float)SEC_PER_WEEK;
                        break;
                }
            }
        }

        public static int ConvertTimeToGems(this TimeSpan time)
        {
            // LONGER than a week: Rewards * week amount
            if(time.TotalSeconds >= SEC_PER_WEEK)
            {
                // The reward scales linearly past a week, for example 14 days is 1209600 s × 180 /
                // 604800 = 360.
                return Mathf.RoundToInt((float)time.TotalSeconds * GEMS_PER_SEC_WEEK);
            }

            // BETWEEN a day and a week: Reward = Lerp(day, week, T), T = time / (week - day)
            else if(time.TotalSeconds >= SEC_PER_DAY)
            {
                // T divides total seconds by the tier width rather than by the offset into the
                // tier. For 2 days, T = 172800 / 518400 ≈ 0.333, and Lerp(40, 180, 0.333) ≈ 86.7,
                // which rounds to 87.
                return Mathf.RoundToInt(Mathf.Lerp(GEMS_PER_DAY, GEMS_PER_WEEK, Mathf.Clamp01((float)time.TotalSeconds / (SEC_PER_WEEK - SEC_PER_DAY))));
            }

            // BETWEEN a hour and a day: Reward = Lerp(hour, day, T), T = time / (day - hour)
            else if(time.TotalSeconds >= SEC_PER_HOUR)
            {
                // At exactly one hour, T = 3600 / 82800 ≈ 0.043, and Lerp(5, 40, 0.043) ≈ 6.5,
                // which rounds to 7.
                return Mathf.RoundToInt(Mathf.Lerp(GEMS_PER_HOUR, GEMS_PER_DAY, Mathf.Clamp01((float)time.TotalSeconds / (SEC_PER_DAY - SEC_PER_HOUR))));
            }

            // LESS than a hour: Reward = Lerp(min, hour, T), T = time / (hour - min), at least 1
            else
            {
                // For 30 s, T ≈ 0.0085 and Lerp(1, 5, T) ≈ 1.03, which rounds to 1. Zero or
                // negative spans clamp T to 0, and Max keeps the result at least 1.
                return Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(GEMS_PER_MIN, GEMS_PER_HOUR, Mathf.Clamp01((float)time.TotalSeconds / (SEC_PER_HOUR - SEC_PER_MIN)))));
            }
        }
    }
}
