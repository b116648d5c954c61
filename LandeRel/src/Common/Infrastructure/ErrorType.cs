namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Type of errors, to be shown in an <see cref="ErrorPopover"/>.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// General covers any error other than a missing connection.
        /// </summary>
        NoConnection,
        General
    }
}
