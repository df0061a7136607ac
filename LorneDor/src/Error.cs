namespace LorneDor
{
    /// <summary>
    /// A printer error; code 0 means no error.
    /// </summary>
    public class Error
    {
        public int code { get; set; }
    }
}
