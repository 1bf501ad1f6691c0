/*
 * Neuron kind enumeration with remplaza_texto as its only member, value zero.
 */
namespace DraveTra.Neuronas;

public enum TipoNeurona
{
    remplaza_texto
}
