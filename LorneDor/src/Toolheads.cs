/*
 * A printer's toolheads, which hold its list of extruders.
 */
using System.Collections.Generic;

namespace LorneDor
{
    public class Toolheads
    {
        public List<Extruder> extruder { get; set; }
    }
}
