namespace LorneDor
{
    public class JobUpdate
    {
        /// <summary>
        /// The job id that GetJobAsync takes.
        /// </summary>
        public string id { get; set; }
        public string machine_name { get; set; }
    }
}
