using System.Collections.Generic;

namespace LorneDor
{
    /// <summary>
    /// A printer as the background service reports it; member names are the service's JSON names.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Every request that acts on a printer names it by this.
        /// </summary>
        public string machine_name { get; set; }
        public PrinterType PrinterType { get; set; }
        public List<int> firmware_version { get; set; }
        public Toolheads toolheads { get; set; }
        public Process current_process { get; set; }
    }
}
