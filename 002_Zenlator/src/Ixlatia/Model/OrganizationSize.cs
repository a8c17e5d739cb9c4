namespace Ixlatia.Model
{
    /// <summary>
    /// Defines the size of an organization in terms of a members range.
    /// </summary>
    public enum OrganizationSize
    {
        /// <summary>
        /// Implicit numbering: SizeOver101 is 5; reordering changes saved values.
        /// </summary>
        Size1 = 0,
        Size2To10,
        Size11To20,
        Size21To50,
        Size51To100,
        SizeOver101
    }
}
