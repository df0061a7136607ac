/*
 * A printer port, known by its name, such as COM3.
 */
namespace LorneDor
{
    public class Port
    {
        public string name { get; set; }
    }
}
