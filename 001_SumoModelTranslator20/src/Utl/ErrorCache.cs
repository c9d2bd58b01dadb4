namespace Utl
{
    /// <summary>
    /// A pool of errors where Size counts the entries in use; Pool.Length may be larger.
    /// </summary>
    public struct ErrorCache
    {
        public IError[] Pool;
        public int Size;
    } // struct ErrorCache
       
} // namespace Utl
