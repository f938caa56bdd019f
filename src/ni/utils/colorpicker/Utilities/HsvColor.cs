namespace ni.utils.colorpicker.Utilities
{
	/// <summary>
	/// Represents the mathematical "Hsv Color" class.
	/// </summary>
    public struct HsvColor
    {
        /// <summary>
        /// The fields are set only in the constructor, so every value has passed through the
        /// ClumpHue and Clump helpers.
        /// </summary>
        public readonly float Hue;
        public readonly float Saturation;
        public readonly float Value;

		/// <summary>
		/// Initializes a new instance of the <see cref="HsvColor"/> struct.
		/// </summary>
		/// <param name="h">The hue.</param>
		/// <param name="s">The saturation.</param>
		/// <param name="v">Value.</param>
        public HsvColor(float h, float s, float v)
        {
            this.Hue = ColorHelper.ClumpHue(h);
            this.Saturation = ColorHelper.Clump(s);
            this.Value = ColorHelper.Clump(v);
        }

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="HsvColor"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="HsvColor"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
		/// <see cref="HsvColor"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj is HsvColor)
            {
                HsvColor c = (HsvColor)obj;
                // Exact float comparison, so colors that differ only by rounding error are
                // unequal.
                return c.Hue == Hue && c.Saturation == Saturation && c.Value == Value;
            }

            return false;
        }

		/// <summary>
		/// Serves as a hash function for a <see cref="HsvColor"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such
		/// as a hash table.</returns>
        public override int GetHashCode()
        {
            // Weights the channels into one int and truncates; for example H 0.5, S 1, V 1 gives
            // 500000 + 10000 + 100 = 510100. Equal colors always hash alike, but distinct colors
            // can share a hash.
            return (int)(Hue * 1000000 + Saturation * 10000 + Value * 100);
        }
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="HsvColor"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="HsvColor"/>.</returns>
		public override string ToString()
        {
            // Three decimals only, so two colors that print alike may still be unequal.
            return "HSV(" + Hue.ToString("f3") + "," + Saturation.ToString("f3") + "," + Value.ToString("f3") + ")";
        }

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="left">The left value.</param>
		/// <param name="right">The right value.</param>
		/// <returns>The result of the operator.</returns>
        public static bool operator ==(HsvColor left, HsvColor right)
        {
            // Both operators go through Equals(object), so they always agree with Equals.
            return left.Equals(right);
        }

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="left">The left value.</param>
		/// <param name="right">The right value.</param>
		/// <returns>The result of the operator.</returns>
        public static bool operator !=(HsvColor left, HsvColor right)
        {
            return !left.Equals(right);
        }
    }
}
