namespace Lorvara.Net
{
    /// <summary>
    /// Represents an IPP attribute value of the type "textWithLanguage" or "nameWithLanguage".
    /// </summary>
    public class IppString
    {
        /// <summary>
        /// Gets or sets the language of the attribute value (as an RFC1766-compliant tag).
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the text of the attribute value.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Allows a <see cref="IppString"/> instance to be created from a value tuple.
        /// </summary>
        public static implicit operator IppString((string text, string language) value)
        {
            // Tuple order is text first, then language, the reverse of the property order above.
            // For example, ("Hello", "en") sets Text to "Hello" and Language to "en". A null in
            // either slot is stored as is.
            return new IppString
            {
                Text = value.text,
                Language = value.language
            };
        }
    }
}
