/*
 * Record of a load element: its name, uniform and bulk loads, and is_point_load.
 */
namespace CP_Load
{
    public class LoadElement
    {
        public string name { get; set; }
        public double uniform_load { get; set; }
        public double bulk_load { get; set; }
        public int is_point_load { get; set; }
    }
}
