/*
 * Holds one named numeric value, used here as a labelled completion slice.
 */
namespace Fentadex.Model
{
    public class DataPoint
    {
        public DataPoint()
        {
        }

        public string Name { get; set; }
        public double Value { get; set; }
    }
}
