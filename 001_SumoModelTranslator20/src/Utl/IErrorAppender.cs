namespace Utl
{

    /// <summary>
    /// Adds an error and returns a bool result.
    /// </summary>
    public interface IErrorAppender
    {        
        bool Append(IError err);
    } // interface IErrorAppender

} // namespace Utl
