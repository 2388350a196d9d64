using System;
using UnityEngine;

namespace App.Utils
{
    public static class Calculation
    {
        /// <summary>
        /// The straight-line distance between (x1, y1) and (x2, y2).
        /// </summary>
        public static float GetDistance(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        /// <summary>
        /// Moves the fraction speed of the way from current to target, so 0.5 lands halfway.
        /// </summary>
        public static Vector2 SmoothMove(Vector2 current, Vector2 target, float speed)
        {
            return current + (target - current) * speed;
        }
    }
}
