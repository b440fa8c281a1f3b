/*
 * Describes the minimum identity of a network device: name, work mode, model, IP address, serial
 * number, firmware version, a simulation flag and a filter string.
 */
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;

namespace ZALREBEX.BusquedaEquipos
{
    public interface IDatosBasicosEquipo
    {
        string Nombre { get; set; }
        ModosTrabajo Modo { get; set; }
        IdsModelo Modelo { get; set; }
        string DirIP { get; set; }
        string NúmeroSerie { get; set; }
        VersiónFirmwareEquipo VersiónFirmware { get; set; }
        bool Simulado { get; set; }
        string Filtros { get; set; }
    }
}
