namespace Ixlatia.Model
{
    /// <summary>
    /// Represents the main activy in which user is involved.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// Later members count up implicitly, so inserting one shifts stored values.
        /// </summary>
        DesignerArtist = 0,
        Marketer,
        ITAndRD,
        Educator,
        Student,
        Other
    }
}
