namespace ZALREBEX.Equipo.Config.Calendarios
{
    /// <summary>
    /// Un mes del calendario: rejilla de 6 semanas por 7 días; las casillas sin día quedan a null
    /// </summary>
    public class Mes
    {
        public int Año { get; set; }
        public int NumeroMes { get; set; }
        public Dia[,] Dias { get; } = new Dia[6, 7];
    }
}
