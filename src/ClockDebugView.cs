/*
 * Debug view text that reports the game clock as a multi-line string. It shows the current time
 * and speed, then lists each ClockLayer enum value with markers for the dominant and active
 * layers. For active layers it adds their completion time and speed. It finishes with Unity's time
 * scale. All values are read from the global clock each time the text is built.
 */
using UnityEngine;
using GameData;
using Utils;
using System;
using Utils.Debug.Views;
using Enum = System.Enum;

public class ClockDebugView : DebugViewTextBase 
{
    override public string viewName { get { return "Clock"; } }

    override protected string debugText
    {
        get
        {
            var time = clock.currentTime;
            var secondsPerHour = clock.realSecondsPerHour;
            var hoursPerSecond = 1.0f / secondsPerHour;
            var dominantLayer = clock.currentDominantLayer;

            string str = "Clock Info\n\n";

            str += "Current Time: " + StringForTime(time) + "\n";

            str += "Real Secs Per Game Hour: " + secondsPerHour.ToString("0.00") + "\n";

            // The speed is shown in whichever unit keeps the figure at 1 or above where possible.
            // For example, 120 real seconds per hour gives 0.0083 hours per second, which is
            // printed as 0.50 game minutes per second.
            if (hoursPerSecond >= 1.0f)
            {
                str += "Game Hours Per Real Sec: " + hoursPerSecond.ToString("0.00") + "\n";
            }
            else
            {
                var minutesPerSecond = hoursPerSecond * 60.0f;
				str += "Game Mins Per Real Sec: " + minutesPerSecond.ToString("0.00") + "\n";
            }
            
            str += "Current Dominant Layer: " + dominantLayer.ToString() + "\n";
            
            str += "\n";

            foreach (ClockLayer layer in Enum.GetValues(typeof(ClockLayer)))
            {
                bool isActive = clock.IsLayerActive(layer);

                // The dominant marker takes precedence over the active marker. Inactive layers get
                // spaces so the names stay aligned.
                var prefix = layer == dominantLayer ? "> " : (isActive ? "-  " : "   ");
                str += prefix + layer.ToString();

                if (isActive)
                {
                    var completionTime = clock.LayerCompletionTime(layer);
                    var secsPerHourForLayer = clock.SpeedOnLayer(layer);
                    str += ", Completion Time: " + StringForTime(completionTime) + ", Real Seconds Per Game Hour For Layer: " + secsPerHourForLayer.ToString("0.00");
                }

                str += "\n";
            }

            str += "UnityEngine.Time.Timescale: " + UnityEngine.Time.timeScale.ToString() + "\n";
            return str;
        }
    }

    /// <summary>
    /// Formats a time as days, hours part and minutes part, for example "2d 5h 30m".
    /// </summary>
    static string StringForTime(Utils.Time time)
    {
        return time.days + "d " + time.hoursPart.hours + "h " + time.minutesPart.minutes + "m";
    }

    static IClock clock { get { return GameData.Static.clock; } }
}
