using UnityEngine;

namespace TimberVisualiser.Extensions
{
    /// <summary>
    /// Helpers for Unity colours used by the visualiser.
    /// </summary>
    internal static class ColourExtensions
    {
        /// <summary>
        /// Applies full opacity to a color
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public static Color Opaque(this Color col)
        {
            // Only alpha is replaced; the red, green and blue channels pass through unchanged.
            return new Color(col.r, col.g, col.b, 1.0f);
        }
    }
}
