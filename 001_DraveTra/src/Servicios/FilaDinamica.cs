using System.Collections.Generic;

namespace DraveTra.Servicios
{
    /// <summary>
    /// Representa una fila dinámica con valores variables.
    /// </summary>
    public class FilaDinamica
    {
        public List<string> Valores { get; set; } = new List<string>();
    }
}
