/*
 * A printer's extruder: its temperatures, and whether a tool and filament are present.
 */
namespace LorneDor
{
    public class Extruder
    {
        public int current_temperature { get; set; }
        public int target_temperature { get; set; }
        public bool tool_present { get; set; }
        public bool filament_presence { get; set; }
    }
}
