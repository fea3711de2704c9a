/*
 * Device kinds; their names are listed as text and parsed back on save.
 */
namespace PelteVio.Models
{
    public enum DeviceTypes
    {
        PandorasBoxServer4RU,
        GenericTCP
    }
}
