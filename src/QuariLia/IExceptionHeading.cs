namespace QuariLia
{
    /// <summary>
    /// Contract for exceptions that can supply a readable heading.
    /// </summary>
    public interface IExceptionHeading
    {
        string GetHeading();
    }
}
