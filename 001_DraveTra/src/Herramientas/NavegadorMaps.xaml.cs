/*
 * Drives a map shown in the gpsDorbeno web view, where clicking a marker selects a service and the
 * buttons then act on it. On first load the view registers a taskbar window and starts a loop that
 * every 800 ms attaches click listeners to the page's arrayMarkers. A marker's listener copies its
 * tooltip text into the data-expediente attribute of #buscarEnMapa, but only while that attribute
 * is empty or missing. Each button handler reads the attribute into labelselected and calls
 * DataServices to find the matching ongoing service row for the current user. It then opens a
 * modal, copies a message, or opens an edit window. DataServices clears both the attribute and
 * labelselected, so each selection is used once.
 */
using DraveTra.Servicios;
using System;
using System.Collections.Generic;
using System.Data;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace DraveTra.Herramientas;

public partial class NavegadorMaps : ContentView
{
    /// <summary>
    /// Expediente read from the page; DataServices compares rows against it and then resets it to
    /// null.
    /// </summary>
    string labelselected;
    public Usuarios.Ds_Inicio dsinicio { get; set; }
    /// <summary>
    /// Makes the Loaded work run only the first time Loaded fires.
    /// </summary>
    bool pageCreate= true;
    /// <summary>
    /// The marker-listener loop keeps running while this is true.
    /// </summary>
    bool SeAsignanScript = true;
    public NavegadorMaps()
	{
		InitializeComponent();
    }

    private async void navegadormaps_Loaded(object sender, EventArgs e)
    {
        if (pageCreate)
        {
            dsinicio.CreateTaskBarWindow(navegadormaps, "OPERADORES GPS");
            pageCreate = false;

            await Task.Delay(100);
            await AsignarFuncionesScript();
        }
    }

    private async Task AsignarFuncionesScript()
    {
        await Task.Run(async () =>
        {
            while (SeAsignanScript)
            {
                try
                {
                    // EvaluateJavaScriptAsync is dispatched to the main thread.
                    // BeginInvokeOnMainThread does not wait, so the 800 ms delay separates
                    // dispatches, not finished script runs.
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Each pass adds another listener to the same markers. Every listener
                            // writes only when the attribute is empty or null, so a new marker can
                            // be selected only after the attribute is cleared.
                            await gpsDorbeno.EvaluateJavaScriptAsync("arrayMarkers.forEach(e=>{" +
                                                                 "e.addEventListener(\"click\",function(){" +
                                                                 "if(document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\") == \"\" || document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\") == null)"+
                                                                 "document.querySelector(\"#buscarEnMapa\").setAttribute(\"data-expediente\",e._tooltip._content);"+
                                                                 "});" +
                                                                 "});");
                        }
                        catch (Exception er) { string e = er.Message;}
                    });

                }
                catch (Exception erro) { string e = erro.Message; }
                await Task.Delay(800);
            }
        });
    }

    async Task< Dictionary<string, object>> DataServices()
    {
        CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
        cn.dataCommand = new Dictionary<string, object>();
        // The user id comes from the first row of the shared DataAplication table.
        cn.dataCommand.Add("iUi", Usuarios.DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
        cn.commandText = "getOnGoingServicesStandAloneTestAc";
    
        DataTable dt = cn.ProcesarSolicitudes();
        Dictionary<string, object> dicServices = new Dictionary<string, object>();
        // Rows whose Expediente equals labelselected are stored under the fixed key "filacb". A
        // second matching row would make Add throw, because the key already exists.
        foreach (DataRow item in dt.Rows)
        {
            if (item["Expediente"].ToString()== labelselected)
            {
                dicServices.Add("filacb", item);
            }
        }
        // Removes the attribute so the next marker click can set a new selection.
        await gpsDorbeno.EvaluateJavaScriptAsync("document.querySelector(\"#buscarEnMapa\").removeAttribute(\"data-expediente\");");
        labelselected = null;
        return dicServices;
    }

    private async void asignarop_Clicked(object sender, EventArgs e)
    {
        labelselected = await gpsDorbeno.EvaluateJavaScriptAsync("document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\");");
        // The script result arrives as text. A null result, the literal "null" or an empty string
        // all count as no selection and show the alert.
        if (labelselected != null && labelselected != "null" && labelselected!="")
        {
            Dictionary<string, object> dicServices= await DataServices();
            // If no ongoing service matches the selected Expediente, nothing happens and no alert
            // is shown.
            if (dicServices.ContainsKey("filacb")) {
                AsignarOpServicio asoop = new AsignarOpServicio();
                asoop.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.5);
                // The modal receives the matched row's Id and Expediente.
                asoop.Id = ((DataRow)dicServices["filacb"])["Id"].ToString();
                asoop.Expediente = ((DataRow)dicServices["filacb"])["Expediente"].ToString();
                await Navigation.PushModalAsync(asoop);
            }
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }
    }

    private async void mensajeop_Clicked(object sender, EventArgs e)
    {
        labelselected = await gpsDorbeno.EvaluateJavaScriptAsync("document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\");");
        if (labelselected != null && labelselected != "null" && labelselected != "")
        {
            Dictionary<string, object> dicServices = await DataServices();
            if (dicServices.ContainsKey("filacb"))
            {
                CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
                cn.dataCommand = new Dictionary<string, object>();
                // The service Id is passed to getData4Clipboard to fetch the message text.
                cn.dataCommand.Add("iEntryId", ((DataRow)dicServices["filacb"])["Id"].ToString());
                cn.commandText = "getData4Clipboard";
                DataTable dt = cn.ProcesarSolicitudes();
                // The clipboard is only written when the procedure returns at least one row. The
                // text is read from its ClipBoard column.
                if (dt.Rows.Count > 0)
                {
                    Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(dt.Rows[0]["ClipBoard"].ToString());
                    await Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", $"MENSAJE DE WHATSAPP DEL EXPEDIENTE: {((DataRow)dicServices["filacb"])["Expediente"].ToString()} PARA EL OPERADOR: {((DataRow)dicServices["filacb"])["Operador"].ToString()} SE AGREGÓ AL PORTAPAPELES", "ok");
                }
            }
        }else
        {
            await Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }

    }

    private async void seguimiento_Clicked(object sender, EventArgs e)
    {
        labelselected = await gpsDorbeno.EvaluateJavaScriptAsync("document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\");");
        if (labelselected != null && labelselected != "null" && labelselected != "")
        {
            Dictionary<string, object> dicServices = await DataServices();
            if (dicServices.ContainsKey("filacb"))
            {
                SeguimientoService ss = new SeguimientoService();
                // The tracking modal gets the client id, Expediente and Id from the matched row.
                ss.cnt_id = ((DataRow)dicServices["filacb"])["Id de Cliente"].ToString();
                ss.Expediente = ((DataRow)dicServices["filacb"])["Expediente"].ToString();
                ss.Id = ((DataRow)dicServices["filacb"])["Id"].ToString();
                await Navigation.PushModalAsync(ss);
            }
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }
    }

    private async void edicionservs_Clicked(object sender, EventArgs e)
    {
        labelselected = await gpsDorbeno.EvaluateJavaScriptAsync("document.querySelector(\"#buscarEnMapa\").getAttribute(\"data-expediente\");");
        if (labelselected != null && labelselected != "null" && labelselected != "")
        {
            Dictionary<string, object> dicServices = await DataServices();
            if (dicServices.ContainsKey("filacb"))
            {
                DataRow dr = (DataRow)dicServices["filacb"];
                ServociosDorbeno sgp= new ServociosDorbeno();
                sgp.client_id= dr["Id de Cliente"].ToString();
                ((Entry)sgp.FindByName("sExpediente")).Text = dr["Expediente"].ToString();
                Window ap = new Window() { Page=sgp};
                // Disables this view while the new window opens and re-enables it after a fixed
                // five seconds, whether or not that window is still open.
                this.IsEnabled = false;
                Application.Current?.OpenWindow(ap);
                await Task.Delay(5000);
                this.IsEnabled = true;
            }
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }

    }
}
