/*
 * Pairs a client's identifier with its description, both held as strings.
 */
namespace DraveTra.Administracion;

public class Cliente
{
    public string Id { get; set; }
    public string Descripcion { get; set; }
}
