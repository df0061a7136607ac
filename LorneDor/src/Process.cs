namespace LorneDor
{
    /// <summary>
    /// The printer's current job; elapsed_time and time_estimation are in seconds.
    /// </summary>
    public class Process
    {
        public int progress { get; set; }
        public int elapsed_time { get; set; }
        public double time_estimation { get; set; }
        public double extrusion_mass_a_grams { get; set; }
        public Error error { get; set; }
    }
}
