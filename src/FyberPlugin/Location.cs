/*
 * Plain mutable data holder pairing a longitude value with a latitude value.
 */
namespace FyberPlugin
{
    public class Location
    {
        public Location()
        {
        }

        public double Long { get; set; }
        public double Lat { get; set; }
    }
}
