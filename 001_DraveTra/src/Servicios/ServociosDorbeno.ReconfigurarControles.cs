/*
 * Applies one stored font size and one stored control height to the fields of the service form,
 * and removes stored data for an entry when automatic capture is off. The parameterless
 * ReconfigureControls sets the font sizes first and then calls the bool overload, which sets the
 * HeightRequest values, so a single call resizes both. Both values come from Preferences. When
 * nothing has been saved, each falls back to the current size of one of the form's own controls.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno
    {
        /// <summary>
        /// Every control listed here gets the same font size; a control left out keeps whatever
        /// size it already had.
        /// </summary>
        private void ReconfigureControls()
        {
            // With no ServiciosFS preference saved, the fallback is sExpediente's current
            // FontSize. For example, if sExpediente has 14 and nothing is saved, every listed
            // control gets 14.
            double FS = Preferences.Get("ServiciosFS", sExpediente.FontSize);
            Pentry_contact_time.FontSize = FS;
            Pentry_contact_time_hora.FontSize = FS;
            Entry_contact_time_hora.FontSize = FS;
            Pentry_t_reglam.FontSize = FS;
            Pentry_t_reglam_hora.FontSize = FS;
            Entry_t_reglam_hora.FontSize = FS;
            Pentry_tiempomuerto_hora.FontSize = FS;
            Pentry_tiempomuerto.FontSize = FS;
            Entry_tiempomuerto_hora.FontSize = FS;
            Pentry_horaespera_id.FontSize = FS;
            Pentry_termino.FontSize = FS;
            Pentry_termino_hora.FontSize = FS;
            Entry_termino_hora.FontSize = FS;
            sFolioCalidad.FontSize = FS;
            Pentry_open_hora.FontSize = FS;
            pentry_horaEntry.FontSize = FS;
            sSubClient.FontSize = FS;
            sExpediente.FontSize = FS;
            Pentry_autoriza.FontSize = FS;
            Pentry_open.FontSize = FS;
            Pentry_fecha.FontSize = FS;
            Pentry_operador_id.FontSize = FS;
            Pentry_autoriza.FontSize = FS;
            Pentry_grua_tipo_id.FontSize = FS;
            Pentry_tiempo_arribo_id.FontSize = FS;
            Pentry_costo.FontSize = FS;
            Pentry_vehiculo.FontSize = FS;
            Pentry_modelo.FontSize = FS;
            Pentry_color.FontSize = FS;
            Pentry_placa.FontSize = FS;
            Pentry_vin.FontSize = FS;
            Pentry_operador_id.FontSize = FS;
            Pentry_diferencia.FontSize = FS;
            Pentry_contacto.FontSize = FS;
            Pentry_municipio_dx.FontSize = FS;
            Pentry_colonia_dx.FontSize = FS;
            Pentry_calle_dx.FontSize = FS;
            Pentry_num.FontSize = FS;
            Pentry_ubicacion.FontSize = FS;
            Pentry_d_municipio_dx.FontSize = FS;
            Pentry_d_colonia_dx.FontSize = FS;
            Pentry_d_calle_dx.FontSize = FS;
            Pentry_d_num.FontSize = FS;
            Pentry_destino.FontSize = FS;
            Pentry_titular.FontSize = FS;
            Pentry_kms.FontSize = FS;
            Pentry_diferencia.FontSize = FS;
            Pentry_horaespera_id.FontSize = FS;
            Pentry_horaespera_id.FontSize = FS;
            Pentry_observaciones.FontSize = FS;
            Pentry_brand_id.FontSize = FS;
            Pentry_extra.FontSize = FS;
            Pentry_xtended_total.FontSize = FS;
            Pentry_folio.FontSize = FS;
            Pentry_origen_url.FontSize = FS;
            Pentry_destino_url.FontSize = FS;
            sFolioCalidad.FontSize = FS;
            Pentry_QuienRecibe.FontSize = FS;
            PformaDePago.FontSize = FS;
            Pentry_bank.FontSize = FS;
            subtotal.FontSize = FS;
            total.FontSize = FS;
            iva.FontSize = FS;
            
            Pentry_operador_id.FontSize = FS;
            Pentry_veh_id.FontSize = FS;
            Pentry_op_has_cash.FontSize = FS;
            // Heights are applied after font sizes, using the separate ServiciosHS preference.
            ReconfigureControls(true);
        }
        /// <summary>
        /// Sets HeightRequest on the form controls to one shared value, and can be called on its
        /// own to change heights without touching font sizes.
        /// </summary>
        private void ReconfigureControls(bool reconf)
        {
            // Without a ServiciosHS preference, the fallback is sSubClient's current
            // HeightRequest. In MAUI an unset request is -1, which leaves every listed control
            // sized by its own content.
            double HS = Preferences.Get("ServiciosHS", sSubClient.HeightRequest);
            Pentry_contact_time.HeightRequest = HS;
            Pentry_contact_time_hora.HeightRequest= HS;
            Entry_contact_time_hora.HeightRequest = HS;
            Pentry_t_reglam.HeightRequest = HS;
            Pentry_t_reglam_hora.HeightRequest = HS;
            Entry_t_reglam_hora.HeightRequest = HS;
            Pentry_tiempomuerto_hora.HeightRequest = HS;
            Pentry_tiempomuerto.HeightRequest = HS;
            Entry_tiempomuerto_hora.HeightRequest = HS;
            Pentry_horaespera_id.HeightRequest = HS;
            Pentry_termino.HeightRequest = HS;
            Pentry_termino_hora.HeightRequest = HS;
            Entry_termino_hora.HeightRequest = HS;
            sFolioCalidad.HeightRequest = HS;
            Pentry_veh_id.HeightRequest = HS;
            Pentry_op_has_cash.HeightRequest = HS;
            Pentry_open_hora.HeightRequest = HS;
            pentry_horaEntry.HeightRequest = HS;
            sSubClient.HeightRequest = HS;
            sExpediente.HeightRequest = HS;
            Pentry_autoriza.HeightRequest = HS;
            Pentry_open.HeightRequest = HS;
            Pentry_fecha.HeightRequest = HS;
            Pentry_autoriza.HeightRequest = HS;
            Pentry_grua_tipo_id.HeightRequest = HS;
            Pentry_tiempo_arribo_id.HeightRequest = HS;
            Pentry_costo.HeightRequest = HS;
            Pentry_vehiculo.HeightRequest = HS;
            Pentry_modelo.HeightRequest = HS;
            Pentry_color.HeightRequest = HS;
            Pentry_placa.HeightRequest = HS;
            Pentry_vin.HeightRequest = HS;
            Pentry_operador_id.HeightRequest = HS;
            Pentry_diferencia.HeightRequest = HS;
            Pentry_contacto.HeightRequest = HS;
            Pentry_municipio_dx.HeightRequest = HS;
            Pentry_colonia_dx.HeightRequest = HS;
            Pentry_calle_dx.HeightRequest = HS;
            Pentry_num.HeightRequest = HS;
            Pentry_ubicacion.HeightRequest = HS;
            Pentry_d_municipio_dx.HeightRequest = HS;
            Pentry_d_colonia_dx.HeightRequest = HS;
            Pentry_d_calle_dx.HeightRequest = HS;
            Pentry_d_num.HeightRequest = HS;
            Pentry_destino.HeightRequest = HS;
            Pentry_titular.HeightRequest = HS;
            Pentry_kms.HeightRequest = HS;
            Pentry_diferencia.HeightRequest = HS;
            Pentry_horaespera_id.HeightRequest = HS;
            Pentry_horaespera_id.HeightRequest = HS;
            Pentry_observaciones.HeightRequest = HS;
            Pentry_brand_id.HeightRequest = HS;
            Pentry_extra.HeightRequest = HS;
            Pentry_xtended_total.HeightRequest = HS;
            Pentry_folio.HeightRequest = HS;
            Pentry_origen_url.HeightRequest = HS;
            Pentry_destino_url.HeightRequest = HS;
            sFolioCalidad.HeightRequest = HS;
            Pentry_QuienRecibe.HeightRequest = HS;
            PformaDePago.HeightRequest = HS;
            Pentry_bank.HeightRequest = HS;
            subtotal.HeightRequest = HS;
            total.HeightRequest = HS;
            iva.HeightRequest = HS;
            Pentry_veh_id.HeightRequest = HS;
        }
        /// <summary>
        /// Removes the stored data registered under entryName through the shared
        /// Procesamiento_neuronas instance.
        /// </summary>
        void DeleteNeuronaData(string entryName)
        {
            // Nothing is removed while portalIA is toggled on, or when entryName is null or empty,
            // so callers may pass an empty name.
            if(!portalIA.IsToggled && !string.IsNullOrEmpty(entryName))
                Neuronas.Procesamiento_neuronas.instance.RemoveZip(entryName);
        }
    }
}
