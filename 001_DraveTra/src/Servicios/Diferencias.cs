/*
 * Plain data holder with two settable string properties, both null until assigned.
 */
namespace DraveTra.Servicios
{
    public class Diferencias
    {
        public string dif_id { get; set; }
        public string dif_dx { get; set; }
    }
}
