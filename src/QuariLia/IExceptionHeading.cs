namespace QuariLia
{
    /// <summary>
    /// Contract for exceptions that can supply a readable heading.
    /// Re-usable convention of decorating base Exception types with this interface so that big classes can try to identify exceptions,
    /// and allow clients to see writable headings for error reporting.
    /// </summary>
    public interface IExceptionHeading
    {
        /// <summary>
        /// Returns a heading that groups errors of this kind in reports.
        /// </summary>
        string GetHeading();
    }
}
