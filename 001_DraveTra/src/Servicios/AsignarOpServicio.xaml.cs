/*
 * Assigns an operator and a tow vehicle to a service entry from a modal page. When the page loads,
 * two pickers are filled from the business layer, one with operators and one with vehicles. Both
 * lists are kept in fields so later handlers can match selections against them. Choosing an
 * operator asks the backend for that operator's vehicle and preselects the matching vehicle. The
 * assign button sends the entry Id, both selected ids and the current user's id. On a non-empty
 * result it copies backend-provided text to the clipboard and shows a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Linq;
using DraveTra;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;


namespace DraveTra.Servicios;

public partial class AsignarOpServicio : ContentPage
{
    List<Operadores> listaOp;
    /// <summary>
    /// Kept after loading so operador_SelectedIndexChanged can search it for the operator's
    /// vehicle.
    /// </summary>
    List<Gruas> listaGrua;
    public string Expediente { get; set; }
    public string Id { get; set; }
    public AsignarOpServicio()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Runs on page load, so Expediente must already be set by the caller for the title and label
    /// to show it.
    /// </summary>
    private void asignaropserv_Loaded(object sender, EventArgs e)
    {

        this.asignopmodal.BackgroundColor = Color.FromRgb(200, 200, 200);
        this.Window.Title = "ASIGNAR OPERADOR: " + this.Expediente;
        this.infoasign.Text = "ASIGNAR OPERADOR: " + this.Expediente;
        GetAllOps();
    }
    private void GetAllOps()
    {
        CapaDeNegocio.CapaDeNegocio requestData = new CapaDeNegocio.CapaDeNegocio();
        requestData.commandText = "getOperatorsList";
        DataTable data = requestData.ProcesarSolicitudes();

        listaOp = new List<Operadores>();
        foreach (DataRow item in data.Rows)
        {
            Operadores operador = new Operadores();
            operador.emp_id = item["emp_id"].ToString();
            operador.emp_showname = item["emp_showname"].ToString();
            listaOp.Add(operador);
        }
        this.operador.ItemsSource = listaOp;

        // The same request object is reused for the vehicle query, with only commandText changed.
        requestData.commandText = "getPows";
        DataTable dataGruas = requestData.ProcesarSolicitudes();

        listaGrua = new List<Gruas>();
        foreach (DataRow item in dataGruas.Rows)
        {
            Gruas grua = new Gruas();
            grua.veh_id = item["veh_id"].ToString();
            grua.veh_economy = item["veh_economy"].ToString();
            grua.veh_powtype = item["veh_powtype"].ToString();
            listaGrua.Add(grua);
        }
        this.grua.ItemsSource = listaGrua;
    }

    private void asignar_Clicked(object sender, EventArgs e)
    {
        // With no selection, SelectedItem is null and the member access throws; the empty catch
        // leaves "0", so the request is still sent with "0" for that field.
        string op = "0";
        string gr = "0";
        try
        {
            op = ((Operadores)this.operador.SelectedItem).emp_id;
        }catch{ }
        try
        {
            gr = ((Gruas)this.grua.SelectedItem).veh_id;
        }
        catch { }


        DataAplication dt = DataAplication.GetInstance();
        CapaDeNegocio.CapaDeNegocio requestData = new CapaDeNegocio.CapaDeNegocio();
        requestData.commandText = "AssignOperatorToService";
        requestData.dataCommand = new Dictionary<string, object>();
        
        requestData.dataCommand.Add("Pentry_id", this.Id);
        requestData.dataCommand.Add("Pentry_operador_id",op);
        requestData.dataCommand.Add("Pentry_veh_id", gr);
        // The user id is read from the first row of the table held by the shared DataAplication
        // instance.
        requestData.dataCommand.Add("iUi", dt.dt.Rows[0]["usr_id"].ToString());

        DataTable result = requestData.ProcesarSolicitudes();
        // Any returned row is taken as a successful assignment.
        if (result.Rows.Count > 0)
        {
            requestData.commandText = "getData4Clipboard";
            requestData.dataCommand = new Dictionary<string, object>();
            requestData.dataCommand.Add("iEntryId", this.Id);
            DataTable data = requestData.ProcesarSolicitudes();
            if (data.Rows.Count > 0)
            {
                // Text is copied only when a row came back and it carries a ClipBoard column.
                if(data.Columns.Contains("ClipBoard"))
                {
                    Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(data.Rows[0]["ClipBoard"].ToString());
                } 
            }

            // The message reads the operator's display name from the picker selection.
            this.DisplayAlert("NORVATIA", ((Operadores)this.operador.SelectedItem).emp_showname + " HA SIDO ASIGNADO AL EXPEDIENTE: " + this.Expediente, "ok");
        }
    }

    private async void volver_Clicked(object sender, EventArgs e)
    {
        await this.Navigation.PopModalAsync();
    }

    private void operador_SelectedIndexChanged(object sender, EventArgs e)
    {
        string op = "0"; 
        try
        {
            op = ((Operadores)this.operador.SelectedItem).emp_id;
        }
        catch { }

        CapaDeNegocio.CapaDeNegocio requestData = new CapaDeNegocio.CapaDeNegocio();
        requestData.commandText = "getOperatorPow";
        requestData.dataCommand = new Dictionary<string, object>();

        // When nothing is selected, "0" is sent as the operator id.
        requestData.dataCommand.Add("iOId", op);
        DataTable result = requestData.ProcesarSolicitudes();
        if (result.Rows.Count > 0)
        {

            // Vehicles are matched by veh_economy, not by veh_id; if several match, the first is
            // chosen, and if none match the vehicle picker keeps its current selection.
            List<Gruas> gruaseleccionada = listaGrua.Where(itemGrua => itemGrua.veh_economy == result.Rows[0]["veh_economy"].ToString()).ToList();
            if(gruaseleccionada.Count > 0)
            {
                this.grua.SelectedItem = gruaseleccionada[0];
            }


        }

    }
}
