/*
 * Carries only a network name, which is null until it is assigned.
 */
namespace AlviNor.Models
{
    public class WifiBase
    {
        public string Name { get; set; }
    }
}
