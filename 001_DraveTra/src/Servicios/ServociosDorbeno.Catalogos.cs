/*
 * Loads the lookup lists for the service form from the business layer and binds them to pickers
 * and suggestion lists. It also copies picker times into their text entries and rebuilds a
 * follow-up grid. GetSubCuentas fills the sub-account picker, loads the authorization suggestions,
 * then calls GetTas. GetTas starts a chain in which each method fills one control and then calls
 * the next: brands, model years, colors, tow types, origin cities, destination cities and finally
 * failures. GetOperatorList runs only after that whole chain returns. Most picker lists start with
 * a placeholder item at index 0, which SaveCostosDorbeno and ObtenerCostosDorbeno treat as nothing
 * selected through their SelectedIndex > 0 checks.
 */
using CapaDeNegocio;
using Newtonsoft.Json;
using System.Data;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Graphics;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{

    /// <summary>
    /// get_follow activaciones.act_sp_followups
    /// </summary>
    void GetFollowUpsAndComments() {
        // Each request uses a new business-layer object: set commandText and dataCommand, then
        // ProcesarSolicitudes returns the result as a DataTable.
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getFollowUpsAndComments";
        cnn.dataCommand = new Dictionary<string, object> {
            { "iEntryId", Pentry_id }
        };
        var Rows = cnn.ProcesarSolicitudes();
        // Row definitions, column definitions and children are all cleared, so a repeated call
        // rebuilds the grid instead of stacking new labels over old ones.
        hisfollowandcomments.RowDefinitions.Clear();
        hisfollowandcomments.ColumnDefinitions.Clear();
        hisfollowandcomments.Clear();

        // Row 0 is reserved for the gray header labels.
        RowDefinition row = new RowDefinition();
        hisfollowandcomments.RowDefinitions.Add(row);

        foreach(DataColumn col in Rows.Columns) {
            Label cLabel = new Label();
            cLabel.Text = col.ColumnName;
            cLabel.Margin = new Thickness(1, 1, 1, 1);
            cLabel.BackgroundColor = Colors.Gray;
            cLabel.LineBreakMode = LineBreakMode.NoWrap;
            hisfollowandcomments.ColumnDefinitions.Add(new ColumnDefinition());
            // The header goes into the column just added, so its index is Count - 1; the third
            // column lands at index 2.
            hisfollowandcomments.Add(cLabel, hisfollowandcomments.ColumnDefinitions.Count - 1, 0);
        }

        foreach(DataRow dr in Rows.Rows) {
            // Each data row appends a grid row and fills row Count - 1, so the first record lands
            // in row 1, below the headers.
            hisfollowandcomments.RowDefinitions.Add(new RowDefinition());
            foreach(DataColumn col in Rows.Columns) {
                Label cLabel = new Label();
                cLabel.Text = dr[col.ColumnName].ToString();
                cLabel.Margin = new Thickness(1, 1, 1, 1);
                cLabel.BackgroundColor = Colors.White;
                cLabel.LineBreakMode = LineBreakMode.NoWrap;
                // The column's position in the table picks the grid column, so each value lines up
                // under its header.
                hisfollowandcomments.Add(cLabel, Rows.Columns.IndexOf(col), hisfollowandcomments.RowDefinitions.Count - 1);
            }
        }
    }


    /// <summary>
    /// Evento de selección de fecha y hora en el campo 'fecha' del formulario de Arribo. Actualiza el campo 'fecha' con la fecha y hora seleccionados.
    /// </summary>
    void EntryFecha() {
        // TimeSpan.ToString() gives "hh:mm:ss", so the first five characters keep "hh:mm";
        // 07:05:00 becomes "07:05". pentry_horaEntry_Unfocused copies the text back the other way.
        pentry_horaEntry.Text = Pentry_fecha_hora.Time.ToString().Substring(0, 5);
    }

    /// <summary>
    /// Same hh:mm copy as EntryFecha; the next three methods repeat it for their own picker and
    /// entry pairs.
    /// </summary>
    void EntryTiempoMuerto() {
        Entry_tiempomuerto_hora.Text = Pentry_tiempomuerto_hora.Time.ToString().Substring(0, 5);
    }

    void EntryContacto() {
        Entry_contact_time_hora.Text = Pentry_contact_time_hora.Time.ToString().Substring(0, 5);
    }

    void EntryTermino() {
        Entry_termino_hora.Text = Pentry_termino_hora.Time.ToString().Substring(0, 5);
    }

    void EntryReglamentario() {
        Entry_t_reglam_hora.Text = Pentry_t_reglam_hora.Time.ToString().Substring(0, 5);
    }

    /// <summary>
    /// get_sub_cuentas act_sp_subcuentas
    /// </summary>
    void GetSubCuentas() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getSubClients";
        // ClientData must already hold a cnt_id value before this runs, because the call reads it
        // directly.
        cnn.dataCommand = new Dictionary<string, object> {
            { "iClientid", ClientData["cnt_id"].ToString() }
        };
        var Rows = cnn.ProcesarSolicitudes();
        List<SubCuentas> subCuenta = new List<SubCuentas>();
        // The placeholder at index 0 carries an empty cnt_id.
        subCuenta.Add(new SubCuentas { Descripcion = "ASIS...", cnt_id = "" });
        foreach(DataRow dr in Rows.Rows) {
            var subC = new SubCuentas();
            subC.Descripcion = dr["Descripcion"].ToString();
            subC.cnt_id = dr["cnt_id"].ToString();
            subCuenta.Add(subC);
        }
        sSubClient.ItemsSource = subCuenta;
        
        // These calls run only after the sub-account picker is bound. GetTas does not return until
        // the rest of the catalog chain has finished.
        GetAuths();
        GetTas();
        GetOperatorList();
    }

    /// <summary>
    /// get_autorizacion
    /// </summary>
    void GetAuths() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getAuths";
        cnn.dataCommand = new Dictionary<string, object> {
            { "iClientid", ClientData["cnt_id"].ToString() }
        };
        var Rows = cnn.ProcesarSolicitudes();
        // The suggestion list is replaced on every call, not appended to.
        sugerenciasAutoriza = new List<Autorizacion>();
        foreach(DataRow dr in Rows.Rows) {
            var auth = new Autorizacion();
            auth.auth_fullname = dr["auth_fullname"].ToString();
            sugerenciasAutoriza.Add(auth);
        }
    }

    /// <summary>
    /// get_tipo_arribo act_sp_tarribo
    /// </summary>
    void GetTas() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getTa";
        var Rows = cnn.ProcesarSolicitudes();
        List<TAs> tas = new List<TAs>();
        // The placeholder carries an empty ta_id.
        tas.Add(new TAs { ta_dx = "ARRIB...", ta_id = "" });
        foreach(DataRow dr in Rows.Rows) {
            var ta = new TAs();
            ta.ta_dx = dr["ta_dx"].ToString();
            ta.ta_id = dr["ta_id"].ToString();
            tas.Add(ta);
        }
        Pentry_tiempo_arribo_id.ItemsSource = tas;
        GetBrands();
    }

    /// <summary>
    /// get_brands activaciones.act_sp_brands
    /// </summary>
    void GetBrands() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getBrands";
        var Rows = cnn.ProcesarSolicitudes();
        List<Brands> brands = new List<Brands>();
        // The brand placeholder uses id "0".
        brands.Add(new Brands { brand_dx = "MARCAS..", brand_id = "0" });
        foreach(DataRow dr in Rows.Rows){
            var brand = new Brands();
            brand.brand_dx = dr["brand_dx"].ToString();
            brand.brand_id = dr["brand_id"].ToString();
            brands.Add(brand);
        }
        Pentry_brand_id.ItemsSource = brands;
        GetModelos();
    }

    /// <summary>
    /// get_modelos
    /// </summary>
    void GetModelos() {
        // Model years are generated on the device, not requested from the server.
        DataTable dtAños = new DataTable();
        dtAños.Columns.Add("entry_modelo");
        // With current year Y, the loop adds Y+25 down to Y-99 inclusive, 125 rows in all, newest
        // first.
        int Year = DateTime.Now.Year + 25;
        while(Year > DateTime.Now.Year - 100) {
            dtAños.Rows.Add(Year);
            Year -= 1;
        }
        List<Años> años = new List<Años>();
        años.Add(new Años { entry_modelo = "MODELO..." });
        foreach(DataRow dr in dtAños.Rows) {
            var a = new Años();
            a.entry_modelo = dr["entry_modelo"].ToString();
            años.Add(a);
        }
        Pentry_modelo.ItemsSource = años;
        GetColors();
    }

    /// <summary>
    /// get_colors
    /// </summary>
    void GetColors() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getColors";
        var Rows = cnn.ProcesarSolicitudes();
        List<Colores> colors = new List<Colores>();
        // Color items carry only their text, with no id.
        colors.Add(new Colores { color_dx = "COLOR..." });
        foreach(DataRow dr in Rows.Rows){
            var color = new Colores();
            color.color_dx = dr["color_dx"].ToString();
            colors.Add(color);
        }
        Pentry_color.ItemsSource = colors;
        GetPowTypes();
    }

    /// <summary>
    /// get_powtypes activaciones
    /// </summary>
    void GetPowTypes() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getPowTypes";
        var Rows = cnn.ProcesarSolicitudes();
        List<Powtypes> powtypes = new List<Powtypes>();
        // SaveCostosDorbeno casts SelectedItem to Powtypes and sends pow_id. It only saves when
        // SelectedIndex > 0, so this "0" placeholder is never sent.
        powtypes.Add(new Powtypes { pow_id = "0", pow_type = "TIPO..." });
        foreach(DataRow dr in Rows.Rows) {
            var pow = new Powtypes();
            pow.pow_type = dr["pow_type"].ToString();
            pow.pow_id = dr["pow_id"].ToString();
            powtypes.Add(pow);
        }
        Pentry_grua_tipo_id.ItemsSource = powtypes;
        GetCities();
    }

    /// <summary>
    /// get_cities
    /// </summary>
    void GetCities() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getCities";
        var Rows = cnn.ProcesarSolicitudes();
        List<Cities> cities = new List<Cities>();
        // city_id "0" makes the placeholder fail SaveCostosDorbeno's int.Parse(cityValue) > 0
        // check.
        cities.Add(new Cities { city_dx = "MUNICIPIO...", city_id = "0" });
        foreach(DataRow dr in Rows.Rows) {
            var municipio = new Cities();
            municipio.city_dx = dr["city_dx"].ToString();
            municipio.city_id = dr["city_id"].ToString();
            cities.Add(municipio);
        }
        Pentry_municipio_dx.ItemsSource = cities;
        GetCitiesD();
    }
    /// <summary>
    /// Runs the same getCities query again and builds a separate list instance for the destination
    /// picker.
    /// </summary>
    void GetCitiesD() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getCities";
        var Rows = cnn.ProcesarSolicitudes();
        List<Cities> cities = new List<Cities>();
        cities.Add(new Cities { city_dx = "MUNICIPIO...", city_id = "0" });
        foreach(DataRow dr in Rows.Rows) {
            var municipio = new Cities();
            municipio.city_dx = dr["city_dx"].ToString();
            municipio.city_id = dr["city_id"].ToString();
            cities.Add(municipio);
        }
        Pentry_d_municipio_dx.ItemsSource = cities;
        GetFails();
    }

    /// <summary>
    /// get_fallas activacione.act_sp_fallas
    /// </summary>
    void GetFails() {
        var cnn = new CapaDeNegocio.CapaDeNegocio();
        cnn.commandText = "getFails";
        var Rows = cnn.ProcesarSolicitudes();
        // An empty result leaves sugerenciasFalla as it was, which is null if it was never set.
        // This is the last link of the chain that GetTas starts.
        if(Rows.Rows.Count > 0) {
            sugerenciasFalla = new List<Fallas>();
            foreach(DataRow dr in Rows.Rows){
                var fall = new Fallas();
                fall.fail_id = dr["fail_id"].ToString();
                fall.fail_dx = dr["fail_dx"].ToString();
                sugerenciasFalla.Add(fall);
            }
        }
    }

}
