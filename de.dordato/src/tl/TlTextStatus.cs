namespace de.dordato.tl
{
    /// <summary>
    /// Status of a translated text (TlTexts.Status). The value is the number stored in the .tlx
    /// file and at the same time the index in TlxEdit's status combo boxes, which are filled from
    /// TlxPackageHelper.GetTlTextStatusValues in this order.
    /// </summary>
    public enum TlTextStatus
    {
        /// <summary>
        /// Not checked yet; a TlTexts row that TlxEdit creates for a new locale starts here.
        /// </summary>
        FuzzyTranslated = 0,
        /// <summary>
        /// The translator confirmed the text.
        /// </summary>
        Translated = 1
    }
}
