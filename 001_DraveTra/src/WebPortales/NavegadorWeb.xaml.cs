/*
 * Watches one service portal in a WebView and copies request data from its pages into the service
 * form held by serviciosgmt. The first navigation starts AutoCaptura, which runs one portal
 * routine chosen by client_id, waits 12 seconds and calls itself again. The manual routines, used
 * when portalvals is on and an expediente is typed, fill the form from that one request. The auto
 * routines, used when portalIA is on, list the portal's requests, check each one against the
 * database, then reset, fill and save the form for every request the database accepts. All page
 * access goes through JavaScript that picks elements by fixed position or id, and the flags
 * inAutoSave and multiban keep runs from overlapping and hold off the periodic reload.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Data;
using System;
using System.Threading.Tasks;
using CapaDeNegocio;
using DraveTra.Usuarios;
using Newtonsoft.Json;
using DraveTra.Servicios;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace DraveTra.WebPortales;

	public partial class NavegadorWeb : ContentPage
	{
    private IntPtr ventana;
    /// <summary>
    /// Form page that receives every captured value. When it is null the Navigated handler never
    /// starts capture. Nearly every other method dereferences it without a check, as do its
    /// FindByName lookups cast straight to Entry, Switch, Picker or Editor.
    /// </summary>
    public ServociosDorbeno serviciosgmt { get; set; }
    public bool AutoRefrescar { get; set; }
    /// <summary>
    /// Compared as text against the fixed ids "4", "7", "9", "16", "25" and "29" to choose which
    /// portal's scripts and selectors run. Any other value makes AutoCaptura do nothing on each
    /// pass except schedule the next one.
    /// </summary>
    public string client_id { get; set; }
    /// <summary>
    /// Copied into the host window's title when the page has loaded.
    /// </summary>
    public string _windowTitle { get; set; }
    /// <summary>
    /// Cleared while the manual routine shared by clients 7 and 29 runs, and set again when it ends
    /// or fails. The 12-second loop therefore skips that routine instead of starting a second copy
    /// while the first is still waiting on the page.
    /// </summary>
    bool multiban = true;
    /// <summary>
    /// False while an auto routine or the client 25 manual routine is running. AutoCaptura starts
    /// auto and manual routines only when it is true, and the reload method only reloads when it is
    /// true, so a page reload is not issued in the middle of a capture.
    /// </summary>
    public bool inAutoSave = true;
    /// <summary>
    /// Makes only the first Navigated event start the capture loop. Later navigations, including
    /// every reload, do not start more loops.
    /// </summary>
    bool autoCapturarBol = true;
    /// <summary>
    /// Makes the session-ended chat message go out once per logout. Sending clears it, and the next
    /// check that finds no login field on the page sets it again.
    /// </summary>
    bool enviarMensaje = true;
    /// <summary>
    /// Tick count of the last reload, starting at page construction. Each auto routine compares it
    /// with DateTime.Now when it finishes and reloads once 27 seconds or more have passed. Example:
    /// a difference of 300,000,000 ticks is 30 seconds, which triggers a reload, while 250,000,000
    /// ticks is 25 seconds, which does not.
    /// </summary>
    long lastRefresh = DateTime.Now.Ticks;

    public NavegadorWeb()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Runs once the page is in its window. It sets the window title, hooks navigation and ties
    /// this window's lifetime to the form's window. For the six portal ids that have routines, it
    /// also reloads the page after 1.5 seconds.
    /// </summary>
    private async void navegadorpage_Loaded(object sender, EventArgs e)
    {
        this.Window.Title = _windowTitle;
        // Every later navigation reaches the handler, but only the first one, while serviciosgmt
        // is set, starts capture.
        navegadorwebgmt.Navigated += Navegadorwebgmt_Navigated;
        if (serviciosgmt != null)
        {
            // When the window showing the form is being destroyed, this browser window is closed
            // as well, so the browser does not stay open without the form it writes into.
            // serviciosgmt.Window must already be set when the page loads.
            this.serviciosgmt.Window.Destroying += (obj, evt) =>
            {
                Application.Current.CloseWindow(this.Window);
            };
        }
        // The same six ids have routines in AutoCaptura. Any other client gets no initial reload.
        if (client_id == "9" || client_id == "25" || client_id == "29" || client_id == "4" || client_id == "16" || client_id == "7")
        {
            await Task.Delay(1500);
            IkeReload();
        }
    }
    /// <summary>
    /// Reloads the portal page only while inAutoSave is true, so a capture in progress is not cut
    /// off. Every script failure is swallowed. A failed reload leaves lastRefresh unchanged, so the
    /// next auto pass that finishes finds 27 seconds elapsed and tries again.
    /// </summary>
    private async void IkeReload()
    {
        try
        {
            if (inAutoSave)
            {
                // Both page handlers are cleared before the reload call, so a handler the portal
                // set cannot raise a leave-page prompt that would hold up the reload.
                await navegadorwebgmt.EvaluateJavaScriptAsync("window.onbeforeunload = null;");
                await navegadorwebgmt.EvaluateJavaScriptAsync("window.onunload = null;");
                // Issued last among the page scripts. Anything run after it acts on the page as it
                // reloads.
                await navegadorwebgmt.EvaluateJavaScriptAsync("location.reload(true);");
                // For client 25 only: 1.5 seconds after the reload, the script clicks the first
                // descendant of the first descendant of the second a[role=button] on the page.
                if (client_id == "25")
                {
                    await Task.Delay(1500);
                    await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"a[role=button]\")[1].querySelectorAll(\"*\")[0].querySelectorAll(\"*\")[0].click();");
                }
                // Stamped only when every reload script ran without throwing.
                lastRefresh = DateTime.Now.Ticks;
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Starts the loop on the first navigation that happens while serviciosgmt is set, then clears
    /// the flag so later navigations return at once. AutoCaptura is async void, so it keeps running
    /// and rescheduling itself after this handler has returned.
    /// </summary>
    private void Navegadorwebgmt_Navigated(object sender, WebNavigatedEventArgs e)
    {
        if (serviciosgmt != null && autoCapturarBol)
        {
            AutoCaptura();
            autoCapturarBol = false;
        }
    }
    /// <summary>
    /// Posts the chat message when called with "1" while the message is still pending. Any other
    /// value does nothing. The auto routines pass "1" when the portal's login field is on the page.
    /// They pass "0" right after setting enviarMensaje back to true when the field is gone, so
    /// exactly one message goes out each time the login page appears.
    /// </summary>
    private void SesionBotPortales(string estatus)
    {
        if (estatus == "1")
        {
            if (enviarMensaje)
            {
                var us = DataAplication.GetInstance();
                var chat = chatClaseDorbeno.GetInstance();
                // The second entry of the form's ClientData gives the client name shown in the
                // message.
                string cliente = serviciosgmt.ClientData[1].ToString();
                var msj = new Dictionary<string, object>();
                msj.Add("mensaje", $"EL PORTAL DEL CLIENTE {cliente} CERRO SESION");
                // The sender is the full name in the first row of the signed-in user's table. An
                // empty table throws here, and the caller's try block then ends that auto pass.
                msj.Add("user", us.dt.Rows[0]["usr_full_name"].ToString());
                // The two-key dictionary (mensaje, user) is sent as JSON text through the chat
                // singleton.
                chat.EnviarMensaje(JsonConvert.SerializeObject(msj));
                // Cleared after sending, so repeated checks every 12 seconds do not resend while
                // the login page stays up.
                enviarMensaje = false;
            }
        }
    }
    /// <summary>
    /// Lets other code start the capture loop directly. Each call starts its own self-rescheduling
    /// cycle, which runs alongside any cycle already going.
    /// </summary>
    public void AutoCapturar()
    {
        AutoCaptura();
    }
    /// <summary>
    /// One pass of the loop. It reads the form's expediente and switches, runs the routine for
    /// client_id, then waits 12 seconds and calls itself. The routines are async void and are not
    /// awaited, so the 12-second wait begins as soon as the chosen routine reaches its first await.
    /// Only inAutoSave and multiban stop a new pass from starting a second copy of a routine that
    /// is still running.
    /// </summary>
    private async void AutoCaptura()
    {
        // Read on every pass, so typing an expediente into the form moves the next pass from the
        // auto branch to the manual branch, and clearing it moves the pass back.
        string exp = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
        // Manual branch: a non-null, non-empty expediente with portalvals on. Anything else,
        // including an empty expediente or portalvals off, falls to the auto branch below, which
        // also needs portalIA on.
        if (exp != "" && exp != null && ((Switch)serviciosgmt.FindByName("portalvals")).IsToggled)
        {
            try
            {
                // While an auto routine fills and saves the expediente it wrote into the form
                // (inAutoSave false), no manual routine starts on that form.
                if (((Switch)serviciosgmt.FindByName("portalvals")).IsToggled && inAutoSave)
                {
                    // Each client id has its own manual reader. Ids 7 and 29 share one, guarded by
                    // multiban.
                    if (client_id == "4")
                    {
                        QualitasVialCaptura();
                    }
                    else  if (client_id == "16")
                    {
                        QualitasColisionCaptura();
                    }
                    else if (client_id == "7" || client_id == "29")
                    {
                        if (multiban)
                        {
                            BanorteMultiPortal();
                        }
                    }
                    else if (client_id == "9")
                    {
                        IkePortal();
                    }
                    else if (client_id == "25")
                    {
                        ChubPortal();
                    }
                }
            }
            catch
            {

            }
        }
        else
        {
            // Each auto routine needs portalIA on and inAutoSave true. Every auto routine sets the
            // flag false before its first await, so the 12-second passes cannot start a second
            // auto run while one is still working through its list.
            if (client_id == "4" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    QualitasVialAutoCaptura();
                }
            }
            else if (client_id == "16" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    QualitasColisionAutoCaptura();
                }
            }
            else if (client_id == "7" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    MultiAutoCaptura();
                }
            }
            else if (client_id == "25" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    ChubAutoCaptura();
                }
            }
            else if (client_id == "29" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    BanAutoCaptura();
                }
            }
            else if (client_id == "9" && ((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
            {
                if (inAutoSave)
                {
                    IkeAutoCaptura();
                }
            }
        }
        // The next pass is scheduled whatever happened above. The call below is not awaited and
        // returns at its own first await, so the self-call does not deepen the stack from pass to
        // pass.
        await Task.Delay(12000);
        AutoCaptura();
    }
    /// <summary>
    /// Manual routine for client 16. It opens the report of the table row whose expediente matches
    /// the form's, reads the report's labels by position, copies them into the form and then clicks
    /// out of the report. Any exception ends the run quietly through the catch.
    /// </summary>
    private async void QualitasColisionCaptura()
    {
        try
        {
            string exp = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
            // In the portal table the expediente sits in the fourth cell, with or without a
            // leading "04", and both sides are compared with that prefix. Example: form value 123
            // gives target "04123". A cell reading "123" becomes "04123" and matches, and so does
            // a cell already reading "04123". The eleventh cell's first child id plus "_menu"
            // names the row's menu, and the link clicked is the A containing "Ver Reporte" whose
            // great-grandparent has that id.
            var jss = "document.querySelectorAll(\"table tbody tr\").forEach((items, nitems)=>{try{var expPortal = items.querySelectorAll(\"td\")[3].innerText;expPortal = expPortal.startsWith(\"04\") ? expPortal:`04${expPortal}`;if(expPortal == " + JsString("04" + exp) + "){var idspn = items.querySelectorAll(\"td\")[10].querySelectorAll(\"*\")[0].id + \"_menu\";document.querySelectorAll(\"*\").forEach(aItems=>{if(aItems.innerText.includes(\"Ver Reporte\") && aItems.tagName == \"A\"){if(aItems.parentNode.parentNode.parentNode.id == idspn){aItems.click();}}});}}catch(ex){}});";
            await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
            // Fixed five-second wait before the report's labels are read.
            await Task.Delay(5000);
            // Labels are read by index under #formaInformacionReporteGrua .row: 13 to 15 give
            // vehicle, model and colour, 4 the contact, 7 and 8 colony and street, 11 and 12 the
            // two coordinates, and 3 the holder. If the portal changes the label order, values
            // land in the wrong fields.
            var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[13].innerText");
            var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[14].innerText");
            var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[15].innerText");

            var contacto = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[4].innerText");
            var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[8].innerText");
            var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[7].innerText");
            var latitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[11].innerText");
            var longitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[12].innerText");


            var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[3].innerText");
            // Arrival time is always the "60" entry for this client.
            serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
            // Brand, model and colour pickers are set from the raw portal text through
            // SeleccionItems. The brand choice is then read back from the picker below.
            serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
            serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
            serviciosgmt.SeleccionItems("Pentry_color", color);
            // When a brand is picked (index above 0), that brand's brand_dx text is cut out of the
            // vehicle string before it goes to Pentry_vehiculo. Example: vehicle "ABC XYZ" with
            // brand_dx "ABC" becomes " XYZ". With no brand picked, the text is kept whole.
            vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
            serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo);
            ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
            ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL";
            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
            ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{latitud}, {longitud}";
            ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
            ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
            ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = contacto;

            // Runs only after every field has been copied. If any read above throws, this click is
            // skipped and the report stays open.
            await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#formaInformacionReporteGrua\").parentElement.parentElement.querySelector(\"a\").click()");

            serviciosgmt.OcultarCampos();
            await Task.Delay(2900);
        }
        catch(Exception ex) 
        {
            var ss = ex.Message;
        }
    }
    /// <summary>
    /// Manual routine for client 4. It follows the same flow as the client 16 routine, but the menu
    /// id comes from the twelfth cell, the link text is "Ver Detalles", and the values come from
    /// labels inside #formaDetalle. Those labels also carry destination colony, street and
    /// municipality.
    /// </summary>
    private async void QualitasVialCaptura()
    {
        try
        {
            string exp = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
            // Same "04" prefix comparison as for client 16. Only the menu cell index and the link
            // text differ.
            var jss = "document.querySelectorAll(\"table tbody tr\").forEach((items, nitems)=>{try{var expPortal = items.querySelectorAll(\"td\")[3].innerText; expPortal = expPortal.startsWith(\"04\") ? expPortal:`04${expPortal}`;if(expPortal == " + JsString("04" + exp) + "){var idspn = items.querySelectorAll(\"td\")[11].querySelectorAll(\"*\")[0].id + \"_menu\";document.querySelectorAll(\"*\").forEach(aItems=>{if(aItems.innerText.includes(\"Ver Detalles\") && aItems.tagName == \"A\"){if(aItems.parentNode.parentNode.parentNode.id == idspn){aItems.click();}}});}}catch(ex){}});";
            await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
            await Task.Delay(5000);
            // Label indexes under #formaDetalle: 1 authorizer; 2 to 4 vehicle, model and colour; 7
            // and 8 the two contact parts; 10, 11 and 13 origin municipality, street and colony;
            // 18 and 19 the coordinates; 20, 21 and 27 destination municipality, colony and
            // street; 30 the holder.
            var autoriza = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[1].innerText");
            var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[2].innerText");
            var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[3].innerText");
            var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[4].innerText");

            var contacto1 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[7].innerText");
            var contacto2 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[8].innerText");

            var delmun = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[10].innerText");
            var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[11].innerText");
            var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[13].innerText");
            var latitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[18].innerText");
            var longitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[19].innerText");



            var delmungd = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[20].innerText");
            var called = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[27].innerText");
            var dcolonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[21].innerText");
            var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[30].innerText");
            serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
            serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
            serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
            serviciosgmt.SeleccionItems("Pentry_color", color);
            // Origin and destination municipality pickers are set here. They play no part in
            // trimming the vehicle text that follows.
            serviciosgmt.SeleccionItems("Pentry_municipio_dx", delmun);
            serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", delmungd);
            vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
            serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo);
            ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
            ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = autoriza;
            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
            ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{latitud}, {longitud}";
            ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
            ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
            ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = dcolonia;
            ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = called;
            ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = $"{contacto1} {contacto2}";

            // Same closing click as for client 16, taken from the first link in #formaDetalle's
            // grandparent.
            await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#formaDetalle\").parentElement.parentElement.querySelector(\"a\").click();");

            serviciosgmt.OcultarCampos();
            await Task.Delay(2900);
        }
        catch(Exception ex)
        {
            var ss =  ex.Message;
        }
    }
    /// <summary>
    /// Polls every 500 ms while the form's Pentry_id is below 1, and stops after 16 polls, about 8
    /// seconds. It returns true whether the id appeared or the wait ran out. Example: an id set 1.2
    /// seconds after the call is seen at the check after the third delay, 1.5 seconds in.
    /// </summary>
    private async Task<bool> EsperarGuardar()
    {
        var experaAgotado = 0;
        while (serviciosgmt.Pentry_id < 1)
        {
            experaAgotado++;
            await Task.Delay(500);
            if (experaAgotado == 16)
            {
                break;
            }
        }
        return true;
    }
    /// <summary>
    /// Auto routine for client 16. It checks for the login field and lists the rows ready for
    /// capture. For each expediente the database accepts, it resets the form, opens the report,
    /// fills the form, saves and waits for the save, then resets the form again and closes the
    /// report. inAutoSave stays false throughout, which also blocks reloads, and is restored after
    /// the try.
    /// </summary>
    private async void QualitasColisionAutoCaptura()
    {
        inAutoSave = false;
        try
        {
            // A count of "0" means the login input is absent, and the message flag is re-armed.
            // Any other result, including a script that returns nothing usable, is treated as
            // logged out and may post the message.
            var ve = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"input[id='j_idt13:username'\").length");
            if (ve == "0")
            {
                enviarMensaje = true;
                SesionBotPortales("0");
            }
            else
            {
                SesionBotPortales("1");
            }
            // A row is listed when its ninth cell has text and its tenth is empty, and the fourth
            // cell's text is pushed. The script's inner try skips any row it cannot read. The
            // script returns a JSON array string such as ["04123","456"].
            var expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelectorAll(\"table tbody tr\").forEach(items=>{try{if(items.querySelectorAll(\"td\")[8].innerText !== \"\" && items.querySelectorAll(\"td\")[9].innerText == \"\"){expedientes.push(items.querySelectorAll(\"td\")[3].innerText);}}catch(err){}});JSON.stringify(expedientes);");
            // An empty result skips the rest. Otherwise every backslash is removed from the text
            // before it is parsed as a JSON array.
            if (expedientes != "")
            {
                var listItems = JArray.Parse(expedientes.Replace("\\", ""));
                if (listItems.Count > 0)
                {
                    // Items are handled one at a time. While this loop runs, inAutoSave stays
                    // false, so the 12-second passes cannot start another auto run.
                    foreach (var item in listItems)
                    {
                        var expedienteCheck = (string)item;
                        // The portal's "04" prefix is dropped to get the bare expediente used
                        // below: "04123" becomes "123", while "456" is kept as is.
                        var expCheck = expedienteCheck.StartsWith("04") ? expedienteCheck.Substring(2) : expedienteCheck;
                        // The database check comes first. A first row whose Nuevo is 0 is the
                        // go-ahead, and an empty table or any other value skips the expediente. A
                        // non-numeric Nuevo throws and ends the whole pass.
                        var dt = validateFixExpediente(expCheck);
                        if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                        {
                            // nuevobtn_Clicked is called directly, with the form's own button as
                            // sender, and the form then gets 2.9 seconds before portalIA is read
                            // again.
                            Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                            // portalIA is read again after the wait. Turning it off during a pass
                            // stops further fills, but each remaining accepted expediente still
                            // gets the reset above.
                            if (((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
                            {
                                ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;
                                // The click script is built from expCheck and uses the same "04"
                                // comparison as the manual routine.
                                var jss = "document.querySelectorAll(\"table tbody tr\").forEach((items, nitems)=>{try{var expPortal = items.querySelectorAll(\"td\")[3].innerText;expPortal = expPortal.startsWith(\"04\") ? expPortal:`04${expPortal}`;if(expPortal == " + JsString("04" + expCheck) + "){var idspn = items.querySelectorAll(\"td\")[10].querySelectorAll(\"*\")[0].id + \"_menu\";document.querySelectorAll(\"*\").forEach(aItems=>{if(aItems.innerText.includes(\"Ver Reporte\") && aItems.tagName == \"A\"){if(aItems.parentNode.parentNode.parentNode.id == idspn){aItems.click();}}});}}catch(ex){}});";
                                await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                                await Task.Delay(5000);
                                var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[13].innerText");
                                var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[14].innerText");
                                var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[15].innerText");

                                var contacto = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[4].innerText");
                                var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[8].innerText");
                                var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[7].innerText");
                                var latitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[11].innerText");
                                var longitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[12].innerText");


                                var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaInformacionReporteGrua .row label\")[3].innerText");
                                serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                                serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
                                serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
                                serviciosgmt.SeleccionItems("Pentry_color", color);
                                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
                                serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo);
                                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL";
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
                                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{latitud}, {longitud}";
                                ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
                                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
                                ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = contacto;

                                ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                                // Focus moves to the vehicle entry and then the holder entry, with
                                // 0.9 seconds after each, all before OcultarCampos and the save.
                                await Task.Delay(900);
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                                await Task.Delay(900);
                                serviciosgmt.OcultarCampos();
                                await Task.Delay(2900);
                                // showAlerts is cleared before saving, and this method never sets
                                // it back.
                                serviciosgmt.showAlerts = false;
                                // The save result is judged only by EsperarGuardar watching
                                // Pentry_id.
                                serviciosgmt.Expediente_SaveN();
                                await EsperarGuardar();
                                // The form is reset again after the wait, whether or not an id
                                // appeared.
                                serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                                await Task.Delay(2900);
                                // The report is closed last, after the second reset. If a read or
                                // the save throws, the catch skips this click and the rest of the
                                // list.
                                await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#formaInformacionReporteGrua\").parentElement.parentElement.querySelector(\"a\").click()");
                            }
                        }
                    }
                }
            }
        }
        catch(Exception ex)
        {
            var ss = ex.Message;
        }
        // Reached after success or failure, because the catch swallows all exceptions.
        inAutoSave = true;
        // A reload is considered only at the end of an auto pass, so a long list of expedientes
        // delays it until the whole list has been handled.
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
        {
            IkeReload();
        }
    }
    /// <summary>
    /// Auto routine for client 4. It follows the client 16 auto flow with this portal's detail
    /// form, cell positions and link text, and fills the destination fields as well.
    /// </summary>
    private async void QualitasVialAutoCaptura()
    {
        inAutoSave = false;
        try
        {
            var ve = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"input[id='j_idt13:username'\").length");
            if (ve == "0")
            {
                enviarMensaje = true;
                SesionBotPortales("0");
            }
            else
            {
                SesionBotPortales("1");
            }
            // The listing rule is one cell to the right of client 16's: the tenth cell must have
            // text and the eleventh be empty. The fourth cell still gives the expediente.
            var expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelectorAll(\"table tbody tr\").forEach(items=>{try{if(items.querySelectorAll(\"td\")[9].innerText !== \"\" && items.querySelectorAll(\"td\")[10].innerText == \"\"){expedientes.push(items.querySelectorAll(\"td\")[3].innerText);}}catch(err){}});JSON.stringify(expedientes);");
            if (expedientes != "")
            {
                var listItems = JArray.Parse(expedientes.Replace("\\", ""));
                if (listItems.Count > 0)
                {
                    foreach (var item in listItems)
                    {
                        var expedienteCheck = (string)item;
                        var expCheck = expedienteCheck.StartsWith("04") ? expedienteCheck.Substring(2) : expedienteCheck;
                        var dt = validateFixExpediente(expCheck);
                        if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                        {
                            Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                            if (((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
                            {
                                ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;
                                // Here the expediente in the script is read back from the
                                // sExpediente entry that was just set, not taken from expCheck
                                // directly.
                                var jss = "document.querySelectorAll(\"table tbody tr\").forEach((items, nitems)=>{try{var expPortal = items.querySelectorAll(\"td\")[3].innerText; expPortal = expPortal.startsWith(\"04\") ? expPortal:`04${expPortal}`;if(expPortal == " + JsString("04" + ((Entry)serviciosgmt.FindByName("sExpediente")).Text) + "){var idspn = items.querySelectorAll(\"td\")[11].querySelectorAll(\"*\")[0].id + \"_menu\";document.querySelectorAll(\"*\").forEach(aItems=>{if(aItems.innerText.includes(\"Ver Detalles\") && aItems.tagName == \"A\"){if(aItems.parentNode.parentNode.parentNode.id == idspn){aItems.click();}}});}}catch(ex){}});";
                                await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                                await Task.Delay(5000);
                                var autoriza = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[1].innerText");
                                var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[2].innerText");
                                var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[3].innerText");
                                var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[4].innerText");

                                var contacto1 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[7].innerText");
                                var contacto2 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[8].innerText");

                                var delmun = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[10].innerText");
                                var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[11].innerText");
                                var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[13].innerText");
                                var latitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[18].innerText");
                                var longitud = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[19].innerText");



                                var delmungd = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[20].innerText");
                                var called = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[27].innerText");
                                var dcolonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[21].innerText");
                                var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#formaDetalle label\")[30].innerText");
                                serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                                serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
                                serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
                                serviciosgmt.SeleccionItems("Pentry_color", color);
                                serviciosgmt.SeleccionItems("Pentry_municipio_dx", delmun);
                                serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", delmungd);
                                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
                                serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo);
                                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = autoriza;
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
                                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{latitud}, {longitud}";
                                ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
                                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
                                ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = dcolonia;
                                ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = called;
                                ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = $"{contacto1} {contacto2}";

                                ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                                await Task.Delay(900);
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                                await Task.Delay(900);
                                serviciosgmt.OcultarCampos();
                                await Task.Delay(2900);
                                serviciosgmt.showAlerts = false;
                                serviciosgmt.Expediente_SaveN();
                                await EsperarGuardar();
                                serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                                await Task.Delay(2900);
                                // Closes the detail view after the second reset, using the same
                                // click as the manual client 4 routine.
                                await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#formaDetalle\").parentElement.parentElement.querySelector(\"a\").click();");
                            }
                        }
                    }
                }
            }
        }
        catch(Exception ex)
        {
            var ss = ex.Message;
        }
        inAutoSave = true;
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
        {
            IkeReload();
        }
    }
    /// <summary>
    /// Manual routine shared by clients 7 and 29. It finds the row in #infoServicioERP whose
    /// seventh cell equals the form's expediente exactly and clicks the first element in its
    /// sixteenth cell. After 3 seconds it copies the opened record's inputs into the form.
    /// </summary>
    private async void BanorteMultiPortal()
    {
        // Cleared before the first await, so the next 12-second pass sees it and skips this
        // routine. Both the normal end and the catch set it back.
        multiban = false;
        try
        {
            string exp = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
            // Read again here. If portalvals is off, nothing is read and multiban is simply
            // restored.
            if (((Switch)serviciosgmt.FindByName("portalvals")).IsToggled)
            {
                // Exact text match, with none of the "04" handling used for clients 4 and 16. If
                // several rows match, each one's button is clicked.
                var jss = "document.querySelector(\"#infoServicioERP\").querySelector(\"table\").querySelector(\"tbody\").querySelectorAll(\"tr\").forEach(item=>{if(item.querySelectorAll(\"td\")[6].innerText == " + JsString(exp) + "){item.querySelectorAll(\"td\")[15].querySelectorAll(\"*\")[0].click();}});";
                await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                await Task.Delay(3000);
                // Values are read by input id through .value. Colour is the exception: it is the
                // text of the span shown while the colour is not being edited.
                var nombreCoordinador = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreCoordinador\").value");
                var armadora = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#armadora\").value");
                var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#modelo\").value");
                var anio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#anio\").value");
                var editarColor = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"span[ng-if='!editarColor']\").innerText");
                var placas = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#placas\").value");
                var numSerie = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#numSerie\").value");

                // Origin ids contain a dot (origen.*), so they are looked up with attribute
                // selectors rather than #id. The destination block does the same with destino.*.
                var delegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.delegacionMunicipio'\").value");
                var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.colonia'\").value");
                var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.calle'\").value");
                var numeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.numeroInterior'\").value");
                var referenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.referenciasAdicionales'\").value");

                var ddelegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.delegacionMunicipio'\").value");
                var dcolonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.colonia'\").value");
                var dcalle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.calle'\").value");
                var dnumeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.numeroInterior'\").value");
                var dreferenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.referenciasAdicionales'\").value");

                var nombreUsuario = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreUsuario\").value");
                var telefono = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#telefonoUsuario\").value");
                // Mapping: the coordinator goes to the authorizer, the make to the brand picker,
                // the model text to the vehicle entry and the year to the model picker. The
                // origin's additional references go to Pentry_ubicacion and the destination's to
                // Pentry_destino.
                serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = nombreCoordinador;
                serviciosgmt.SeleccionItems("Pentry_brand_id", armadora);
                ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Text = modelo;
                serviciosgmt.SeleccionItems("Pentry_modelo", anio);
                serviciosgmt.SeleccionItems("Pentry_color", editarColor);
                ((Entry)serviciosgmt.FindByName("Pentry_placa")).Text = placas;
                ((Entry)serviciosgmt.FindByName("Pentry_vin")).Text = numSerie;
                serviciosgmt.SeleccionItems("Pentry_municipio_dx", delegacionMunicipio);
                ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
                ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = numeroInterior;
                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = referenciasAdicionales;
                serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", ddelegacionMunicipio);
                ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = dcolonia;
                ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = dcalle;
                ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = dnumeroInterior;
                ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = dreferenciasAdicionales;
                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = nombreUsuario;
                ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = telefono;

                // After the form is filled, the link in #headingTwo3_36 is clicked, and 3 seconds
                // later OcultarCampos runs.
                await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#headingTwo3_36\").querySelector(\"a\").click()");
                await Task.Delay(3000);
                serviciosgmt.OcultarCampos();
            }
            multiban = true;
        }
        catch
        {
            multiban = true;
        }
    }
    /// <summary>
    /// Manual routine for client 25. It opens the request whose list label contains the form's
    /// expediente, waits 6 seconds, and reads the detail tables and map markers. It then fills the
    /// form, working out location, colony, street and number from mixed text. inAutoSave is false
    /// while it runs, holding off auto routines and reloads, and nothing is saved here.
    /// </summary>
    private async void ChubPortal()
    {
        inAutoSave = false;
        try
        {
            if (((Switch)serviciosgmt.FindByName("portalvals")).IsToggled)
            {
                string exp = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
                // Substring match (includes), so a label that merely contains the expediente also
                // matches, and its parent is clicked.
                var jss = "document.querySelectorAll(\".pull-left.ng-binding\").forEach(items=>{if(items.innerText.includes(" + JsString(exp) + ")){items.parentElement.click();}});";
                await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                await Task.Delay(6000);
                // All reads are by position in the .table.table-bordered.table-striped tables.
                // Table 0 holds the origin and destination cells at odd indexes 5 to 19, table 2
                // holds make, sub-make, model and colour, table 3 holds the holder and two more
                // make candidates, and table 1 holds one further make candidate.
                var origen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[5].innerText");
                var coorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[7].innerText");
                var colorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[9].innerText");

                var coldestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[11].innerText");

                var calorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[13].innerText");
                var caldestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[15].innerText");


                var numorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[17].innerText");
                var numdestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[19].innerText");

                var marca = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[3].innerText");
                var submarca = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[7].innerText");
                var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[11].innerText");
                var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[15].innerText");
                var cliente = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[1].innerText");
                // The titles of the second and third elements with an aria-label give the origin
                // and destination address lines. Municipality, colony and street all come from
                // these.
                var ubicacionMapaO = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"div[aria-label]\")[1].title");
                var ubicacionMapaD = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"div[aria-label]\")[2].title");
                var marca1 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[1].querySelectorAll(\"td\")[3].innerText");
                var marca2 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[5].innerText");
                var vehiculoDetalle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[7].innerText");
                string ubicacionO = "";
                string ubicacionD = "";
                // Scans the space-separated tokens of colorigen and keeps the text from the last
                // token whose value, with commas removed, lies strictly between 15 and 35. Tokens
                // that fail to parse count as 0 and are passed over. Example: "ABC 20.5, 7.25"
                // splits into "ABC", "20.5," and "7.25". Only 20.5 is in range, so ubicacionO
                // becomes "20.5, 7.25".
                foreach(var item in colorigen.Split(' '))
                {
                    double vv = 0;
                    try
                    {
                         vv = double.Parse(item.Replace(",",""));
                    }
                    catch
                    {

                    }
                    if(vv > 15 && vv < 35)
                    {
                        // IndexOf finds the token's first occurrence anywhere in the text, so the
                        // kept text starts at that first occurrence.
                        ubicacionO = colorigen.Substring(colorigen.IndexOf(item));
                    }
                }
                // Same scan for the destination cell, giving ubicacionD.
                foreach (var item in coldestino.Split(' '))
                {
                    double vv = 0;
                    try
                    {
                        vv = double.Parse(item.Replace(",", ""));
                    }
                    catch
                    {

                    }
                    if (vv > 15 && vv < 35)
                    {
                        ubicacionD = coldestino.Substring(coldestino.IndexOf(item));
                    }
                }

                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = ubicacionO;
                ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = ubicacionD;

                ((Editor)serviciosgmt.FindByName("Pentry_observaciones")).Text = $"ORIGEN {ubicacionMapaO}\nDESTINO {ubicacionMapaD}\n";
                // The brand is tried from four sources in order, each only while nothing beyond
                // index 0 is picked: the make cell, then table 1's cell, then table 3's, then the
                // vehicle detail, all upper-cased.
                serviciosgmt.SeleccionItems("Pentry_brand_id", marca.ToUpper());
                if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                {
                    serviciosgmt.SeleccionItems("Pentry_brand_id", marca1.ToUpper());
                }
                if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                {
                    serviciosgmt.SeleccionItems("Pentry_brand_id", marca2.ToUpper());
                }
                if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                {
                    serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculoDetalle.ToUpper());
                }
                serviciosgmt.SeleccionItems("Pentry_color", color);
                serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
                // The municipality pickers receive the full map titles for origin and destination.
                serviciosgmt.SeleccionItems("Pentry_municipio_dx", ubicacionMapaO);
                serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", ubicacionMapaD);
                // Arrival time for this client is the "90" entry.
                serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "90");
                var so = false;
                // so is true when any digit 0 to 9 appears in the origin number cell. A cell with
                // no digit, such as "S/N", gives "0" for the number.
                for (int i = 0; i < 10; i++)
                {
                    if (numorigen.Contains(i.ToString()))
                    {
                        so = true;
                    }
                }
                var sd = false;
                // sd applies the same digit test to the destination number cell.
                for (int i = 0; i < 10; i++)
                {
                    if (numdestino.Contains(i.ToString()))
                    {
                        sd = true;
                    }
                }
                ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = so ? numorigen : "0";
                ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = sd ? numdestino : "0";
                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = cliente;
                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = ubicacionMapaO.Split(',').Length >= 2 ? ubicacionMapaO.Split(',')[1] : ubicacionMapaO;
                ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = ubicacionMapaD.Split(',').Length >= 2 ? ubicacionMapaD.Split(',')[1] : ubicacionMapaD;
                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = ubicacionMapaO.Split(',').Length >= 1 ? ubicacionMapaO.Split(',')[0] : ubicacionMapaO;
                ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = ubicacionMapaD.Split(',').Length >= 1 ? ubicacionMapaD.Split(',')[0] : ubicacionMapaD;


                // The street is the part of the map title before the first comma, and the colony
                // the second part. Split always returns at least one element, so the street always
                // gets part 0. Any digits in that street then move to the number field, replacing
                // the table value. Example: "AV UNO 123, CENTRO" gives colony " CENTRO", street
                // "AV UNO " and number "123".
                var numo = Regex.Replace(((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text, @"\D", "");
                var numd = Regex.Replace(((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text, @"\D", "");
                if (!string.IsNullOrEmpty(numo))
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = numo;
                    ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text.Replace(numo, "");
                }
                // The destination street gets the same digit move.
                if (!string.IsNullOrEmpty(numd))
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = numd;
                    ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text.Replace(numd, "");
                }

                // The sub-make goes to the vehicle entry, and the authorizer is the fixed text
                // "PORTAL WEB".
                serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", submarca);
                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL WEB";
                // When colorigen has three or more comma parts and the first part parses as a
                // number, the location is rewritten as the first two parts, replacing the token
                // scan's result. Example: "1.5,2.5,X" gives "1.5,2.5". A first part that fails to
                // parse leaves the earlier value.
                if (colorigen.Split(',').Length > 2)
                {
                    double latO = 0;
                    try
                    {
                        latO = double.Parse(colorigen.Split(',')[0]);
                        ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{colorigen.Split(',')[0]},{colorigen.Split(',')[1]}";
                    }
                    catch
                    {

                    }
                }
                // Same rule for the destination location.
                if (coldestino.Split(',').Length > 2)
                {
                    double latD = 0;
                    try
                    {
                        latD = double.Parse(coldestino.Split(',')[0]);
                        ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = $"{coldestino.Split(',')[0]},{coldestino.Split(',')[1]}";
                    }
                    catch
                    {

                    }
                }
            }
            // Runs even when portalvals was off, because it sits outside that check.
            serviciosgmt.OcultarCampos();
        }
        catch
        {

        }
        // Restored after success or failure, since every exception in between is swallowed.
        inAutoSave = true;
    }
    /// <summary>
    /// Manual routine for client 9. It clicks the expediente link whose text equals the form's and,
    /// after 0.6 seconds, reads the element whose id is "grua" plus the expediente. The first tab
    /// pane gives vehicle, plate, holder, account and the dolly text, and the second gives origin,
    /// destination, their location texts and the references. Words with U+FFFD (a broken letter) are respelled, and the
    /// comma-separated addresses are split into colony, street and number.
    /// </summary>
    private async void IkePortal()
    {
        try
        {
            if (((Switch)serviciosgmt.FindByName("portalvals")).IsToggled)
            {
                string exped = ((Entry)serviciosgmt.FindByName("sExpediente")).Text;
                // Exact-text match on the expediente link, and every matching link is clicked.
                var click = "document.querySelectorAll(\"a[class='id-expedient ng-binding']\").forEach(items=>{if(items.innerText == " + JsString(exped) + "){items.click();}});";
                await navegadorwebgmt.EvaluateJavaScriptAsync(click);
                await Task.Delay(600);

                // The container id is built from the expediente, e.g. expediente 789 reads from id
                // "grua789". JsString turns that id into a quoted literal inside the script.
                var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[0].innerText");
                var placa = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[1].innerText");
                var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[2].innerText");
                var cuenta = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[3].innerText");
                // The dolly text is the eighth binding of the first tab pane.
                var dolly = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[7].innerText");

                var origen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[0].innerText");
                // The location texts, the fourth and tenth bindings of the second pane, go
                // straight into Pentry_ubicacion and Pentry_destino without parsing.
                var latorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[3].innerText");
                var destino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[4].innerText");
                var latdestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[9].innerText");

                // The references are the third binding of the second pane, and the only test made
                // on them is for "CITA".
                var referencias = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + exped) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[2].innerText");

                // Selects every space-separated word containing U+FFFD in the origin and destination.
                // The word lists are built from the text as first read, so replacements made in
                // the loop do not change which words are visited.
                var palabrasori = origen.Split(' ').ToList().Where(item => item.Contains('\uFFFD')); ;
                var palabrasdes = destino.Split(' ').ToList().Where(item => item.Contains('\uFFFD'));
                if (palabrasori.Count() > 0)
                {
                    foreach (var item in palabrasori)
                    {
                        var palabra = item;
                        try
                        {
                            // The literal two-character sequences backslash-n and backslash-t, not
                            // real line breaks, are removed before the word is sent for
                            // correction. The corrected word then replaces every occurrence of the
                            // original in origen, and a failure leaves the word as it was.
                            var correccion = await SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                            origen = origen.Replace(palabra, correccion);
                        }
                        catch
                        {

                        }
                    }
                }

                // Destination words are corrected the same way.
                if (palabrasdes.Count() > 0)
                {
                    foreach (var item in palabrasdes)
                    {
                        var palabra = item;
                        try
                        {
                            var correccion = await SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                            destino = destino.Replace(palabra, correccion);
                        }
                        catch
                        {

                        }
                    }
                }

                // The account text, with one fixed substring rewritten, selects the sub-client
                // picker.
                serviciosgmt.SeleccionItems("sSubClient", cuenta.Replace("PRIMERO SEGUROS","PRIEMROS SEGUROS "));
                // References containing "CITA" select the "CITA" arrival time; otherwise "60" is
                // used.
                if (referencias.Contains("CITA"))
                {
                    serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "CITA");
                }
                else
                {
                    serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                }
                // The whole vehicle text is offered to the brand, model and colour pickers. The
                // text of each picked entry is then cut out of it, and "AUTO" is removed too.
                // Example: "ABC XYZ 2020 ROJO AUTO" with picks ABC, 2020 and ROJO leaves " XYZ   "
                // for the vehicle entry.
                serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
                serviciosgmt.SeleccionItems("Pentry_modelo", vehiculo);
                serviciosgmt.SeleccionItems("Pentry_color", vehiculo);
                serviciosgmt.SeleccionItems("Pentry_municipio_dx", origen);
                serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", destino);
                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL";
                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
                // The model pick is read as Años and its entry_modelo removed, and the colour pick
                // is read as Colores and its color_dx removed. Each cut happens only when that
                // picker's index is above 0.
                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_modelo")).SelectedIndex > 0 ? vehiculo.Replace(((Años)((Picker)serviciosgmt.FindByName("Pentry_modelo")).SelectedItem).entry_modelo, "") : vehiculo;
                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_color")).SelectedIndex > 0 ? vehiculo.Replace(((Colores)((Picker)serviciosgmt.FindByName("Pentry_color")).SelectedItem).color_dx, "") : vehiculo;
                serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo.Replace("AUTO", ""));
                ((Entry)serviciosgmt.FindByName("Pentry_placa")).Text = placa;
                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = latorigen;
                ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = latdestino;


                // The colony is the second comma part if it contains "COL.", otherwise the third,
                // otherwise the whole address, with "COL. " removed. An address with fewer parts
                // than the rule reaches makes the index throw, which ends the run in the catch.
                // Example: "CALLE UNO 45, COL. CENTRO DEL. O MUN. X" gives " CENTRO DEL. O MUN.
                // X".
                var corigen = origen.Split(',')[1].Contains("COL.") ? origen.Split(',')[1].Replace("COL. ", "") : origen.Split(',')[2].Contains("COL.") ? origen.Split(',')[2].Replace("COL. ", "") : origen;
                // The destination colony uses the same rule.
                var cdestino = destino.Split(',')[1].Contains("COL.") ? destino.Split(',')[1].Replace("COL. ", "") : destino.Split(',')[2].Contains("COL.") ? destino.Split(',')[2].Replace("COL. ", "") : destino;
                // Text containing "SIN NOMBRE" is kept whole. Otherwise everything from "DEL. O
                // MUN." onward is cut, so the example above becomes " CENTRO ".
                if (corigen.Contains("SIN NOMBRE"))
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = corigen;
                }
                else
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = corigen.Contains("DEL. O MUN.") ? corigen.Substring(0, corigen.IndexOf("DEL. O MUN.")) : corigen;
                }
                if (cdestino.Contains("SIN NOMBRE"))
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = cdestino;
                }
                else
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = cdestino.Contains("DEL. O MUN.") ? cdestino.Substring(0, cdestino.IndexOf("DEL. O MUN.")) : cdestino;
                }
                // vorigen is the last space-separated word of the part just before the colony
                // part. If it holds a digit, that word is removed from the street and its digits
                // become the number. Otherwise the street is that part unchanged and the number is
                // "0". In the example, vorigen is "45", the street is "CALLE UNO " and the number
                // is "45".
                var vorigen = origen.Split(',')[1].Contains("COL.") ? origen.Split(',')[0].Split(' ')[origen.Split(',')[0].Split(' ').Length - 1] : origen.Split(',')[2].Contains("COL.") ? origen.Split(',')[1].Split(' ')[origen.Split(',')[1].Split(' ').Length - 1] : "";
                // co is true when any digit 0 to 9 appears in vorigen, so an empty vorigen gives
                // false.
                var co = false;
                for (int i = 0; i < 10; i++)
                {
                    if (vorigen.Contains(i.ToString()))
                    {
                        co = true;
                    }
                }
                // When neither part 1 nor part 2 contains "COL.", both vorigen and the street are
                // empty and the number is "0".
                var callO = origen.Split(',')[1].Contains("COL.") ? co ? origen.Split(',')[0].Replace(vorigen, "") : origen.Split(',')[0] : origen.Split(',')[2].Contains("COL.") ? co ? origen.Split(',')[1].Replace(vorigen, "") : origen.Split(',')[1] : "";
                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = callO;
                ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = co ? Regex.Replace(vorigen, @"\D", "") : "0";
                // The destination street and number are split by the same rule.
                var vdestino = destino.Split(',')[1].Contains("COL.") ? destino.Split(',')[0].Split(' ')[destino.Split(',')[0].Split(' ').Length - 1] : destino.Split(',')[2].Contains("COL.") ? destino.Split(',')[1].Split(' ')[destino.Split(',')[1].Split(' ').Length - 1] : "";
                var cd = false;
                for (int i = 0; i < 10; i++)
                {
                    if (vdestino.Contains(i.ToString()))
                    {
                        cd = true;
                    }
                }
                var calld = destino.Split(',')[1].Contains("COL.") ? cd ? destino.Split(',')[0].Replace(vdestino, "") : destino.Split(',')[0] : destino.Split(',')[2].Contains("COL.") ? cd ? destino.Split(',')[1].Replace(vdestino, "") : destino.Split(',')[1] : "";
                ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = calld;
                ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = cd ? Regex.Replace(vdestino, @"\D", "") : "0";
                // When the dolly text contains "DOLLY", the origin colony is prefixed with
                // "**DOLLY** ".
                if (dolly.Contains("DOLLY"))
                {
                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = "**DOLLY** " + ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text;
                }

                serviciosgmt.OcultarCampos();
                // After OcultarCampos, the same link is clicked again, using the same exact-text
                // match as at the start.
                await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"a[class='id-expedient ng-binding']\").forEach(items=>{if(items.innerText == " + JsString(exped) + "){items.click();}});");
            }
        }
        catch(Exception ex)
        {
            var ss = ex.Message;
        }
    }
    /// <summary>
    /// Turns any string into a JSON string literal, double-quoted and escaped, which the scripts
    /// use directly as a JavaScript string. A quote or backslash in the value therefore cannot end
    /// the literal early, and null becomes an empty literal. Example: the text 12"3 becomes
    /// "12\"3", outer quotes included.
    /// </summary>
    private static string JsString(string value)
    {
        return JsonConvert.SerializeObject(value ?? "");
    }
    /// <summary>
    /// Runs the validateFixExpediente command with the same expediente as both old and new value,
    /// the signed-in user's id, and zeros for type, folios and clients, then returns the resulting
    /// table. Callers go ahead only when the first row's Nuevo is 0.
    /// </summary>
    private DataTable validateFixExpediente(string expCheck)
    {
        // A new business-layer object is made on each call. commandText names the command and
        // dataCommand carries its parameters.
        var oCapaNegocio = new CapaDeNegocio.CapaDeNegocio();
        var us = DataAplication.GetInstance();
        oCapaNegocio.commandText = "validateFixExpediente";
        oCapaNegocio.dataCommand = new Dictionary<string, object>();
        oCapaNegocio.dataCommand.Add("sOldExp", expCheck);
        oCapaNegocio.dataCommand.Add("sNewExp", expCheck);
        // usr_id comes from the first row of the shared user table, and an empty table throws
        // here.
        oCapaNegocio.dataCommand.Add("iUi", us.dt.Rows[0]["usr_id"].ToString());
        oCapaNegocio.dataCommand.Add("iType", 0);
        oCapaNegocio.dataCommand.Add("sOldFolio", 0);
        oCapaNegocio.dataCommand.Add("sNewFolio", 0);
        oCapaNegocio.dataCommand.Add("iOldClient", 0);
        oCapaNegocio.dataCommand.Add("iNewClient", 0);
        return oCapaNegocio.ProcesarSolicitudes();
    }
    /// <summary>
    /// Auto routine for client 25. It lists accepted requests, and for each one the database
    /// accepts, it resets the form, opens the request and fills it by the manual client 25 rules.
    /// It saves unless a key value contains "NULL".
    /// </summary>
    private async void ChubAutoCaptura()
    {
        inAutoSave = false;
        try
        {
            // For this portal the login field is #login-username. The message flag is handled as
            // in the other auto routines.
            if (await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#login-username\").length") == "0")
            {
                enviarMensaje = true;
                SesionBotPortales("0");
            }
            else
            {
                SesionBotPortales("1");
            }
            // Collects the list labels whose parent text contains " - Aceptado" and takes that
            // parent text with the marker removed, then with its first space removed, since a
            // JavaScript replace with a string argument changes only the first match. Example: "AB
            // 123 - Aceptado" gives "AB123".
            string expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelectorAll(\".pull-left.ng-binding\").forEach(items=>{if(items.parentElement.innerText.includes(\" - Aceptado\")){expedientes.push(items.parentElement.innerText.replace(\" - Aceptado\",\"\").replace(\" \",\"\"));}});JSON.stringify(expedientes);");
            await Task.Delay(1500);
            // Text that does not parse as a JSON array throws, and the catch ends the pass.
            var listItems = JArray.Parse(expedientes.Replace("\\", ""));
            if (listItems.Count > 0)
            {
                foreach (var item in listItems)
                {
                    var expCheck = (string)item;
                    // Only the database check applies here. The quote check used for clients 7 and
                    // 29 is not part of this routine.
                    var dt = validateFixExpediente(expCheck);
                    if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                    {
                        Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                        serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                        await Task.Delay(2900);
                        ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;
                        // Opened with the same substring match as the manual routine, but with 4
                        // seconds before reading instead of 6.
                        await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".pull-left.ng-binding\").forEach(items=>{if(items.innerText.includes(" + JsString(expCheck) + ")){items.parentElement.click();}});");
                        await Task.Delay(4000);
                        var origen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[5].innerText");
                        var coorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[7].innerText");
                        var colorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[9].innerText");

                        var coldestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[11].innerText");

                        var calorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[13].innerText");
                        var caldestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[15].innerText");


                        var numorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[17].innerText");
                        var numdestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[0].querySelectorAll(\"td\")[19].innerText");

                        var marca = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[3].innerText");
                        var submarca = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[7].innerText");
                        var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[11].innerText");
                        var color = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[2].querySelectorAll(\"td\")[15].innerText");
                        var cliente = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[1].innerText");
                        var ubicacionMapaO = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"div[aria-label]\")[1].title");
                        var ubicacionMapaD = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"div[aria-label]\")[2].title");
                        var marca1 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[1].querySelectorAll(\"td\")[3].innerText");
                        var marca2 = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[5].innerText");
                        var vehiculoDetalle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\".table.table-bordered.table-striped\")[3].querySelectorAll(\"td\")[7].innerText");

                        // The location scan, the brand fallback and the later comma rule all
                        // follow the manual client 25 routine.
                        string ubicacionO = "";
                        string ubicacionD = "";
                        foreach (var item1 in colorigen.Split(' '))
                        {
                            double vv = 0;
                            try
                            {
                                vv = double.Parse(item1.Replace(",", ""));
                            }
                            catch
                            {

                            }
                            if (vv > 15 && vv < 35)
                            {
                                ubicacionO = colorigen.Substring(colorigen.IndexOf(item1));
                            }
                        }
                        foreach (var item1 in coldestino.Split(' '))
                        {
                            double vv = 0;
                            try
                            {
                                vv = double.Parse(item1.Replace(",", ""));
                            }
                            catch
                            {

                            }
                            if (vv > 15 && vv < 35)
                            {
                                ubicacionD = coldestino.Substring(coldestino.IndexOf(item1));
                            }
                        }

                        ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = ubicacionO;
                        ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = ubicacionD;

                        ((Editor)serviciosgmt.FindByName("Pentry_observaciones")).Text = $"ORIGEN {ubicacionMapaO}\nDESTINO {ubicacionMapaD}\n";
                        serviciosgmt.SeleccionItems("Pentry_brand_id", marca.ToUpper());
                        if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                        {
                            serviciosgmt.SeleccionItems("Pentry_brand_id", marca1.ToUpper());
                        }
                        if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                        {
                            serviciosgmt.SeleccionItems("Pentry_brand_id", marca2.ToUpper());
                        }
                        if (((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex <= 0)
                        {
                            serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculoDetalle.ToUpper());
                        }
                        serviciosgmt.SeleccionItems("Pentry_color", color);
                        serviciosgmt.SeleccionItems("Pentry_modelo", modelo);
                        serviciosgmt.SeleccionItems("Pentry_municipio_dx", ubicacionMapaO);
                        serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", ubicacionMapaD);
                        serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "90");
                        var so = false;
                        for (int i = 0; i < 10; i++)
                        {
                            if (numorigen.Contains(i.ToString()))
                            {
                                so = true;
                            }
                        }
                        var sd = false;
                        for (int i = 0; i < 10; i++)
                        {
                            if (numdestino.Contains(i.ToString()))
                            {
                                sd = true;
                            }
                        }
                        ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = so ? numorigen : "0";
                        ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = sd ? numdestino : "0";
                        ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = cliente;
                        ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                        ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = ubicacionMapaO.Split(',').Length >= 2 ? ubicacionMapaO.Split(',')[1] : ubicacionMapaO;
                        ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = ubicacionMapaD.Split(',').Length >= 2 ? ubicacionMapaD.Split(',')[1] : ubicacionMapaD;
                        ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = ubicacionMapaO.Split(',').Length >= 1 ? ubicacionMapaO.Split(',')[0] : ubicacionMapaO;
                        ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = ubicacionMapaD.Split(',').Length >= 1 ? ubicacionMapaD.Split(',')[0] : ubicacionMapaD;


                        var numo = Regex.Replace(((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text, @"\D", "");
                        var numd = Regex.Replace(((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text, @"\D", "");
                        if (!string.IsNullOrEmpty(numo))
                        {
                            ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = numo;
                            ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text.Replace(numo, "");
                        }
                        if (!string.IsNullOrEmpty(numd))
                        {
                            ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = numd;
                            ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text.Replace(numd, "");
                        }

                        serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", submarca);
                        ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL WEB";
                        if (colorigen.Split(',').Length > 2)
                        {
                            double latO = 0;
                            try
                            {
                                latO = double.Parse(colorigen.Split(',')[0]);
                                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = $"{colorigen.Split(',')[0]},{colorigen.Split(',')[1]}";
                            }
                            catch
                            {

                            }
                        }
                        if (coldestino.Split(',').Length > 2)
                        {
                            double latD = 0;
                            try
                            {
                                latD = double.Parse(coldestino.Split(',')[0]);
                                ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = $"{coldestino.Split(',')[0]},{coldestino.Split(',')[1]}";
                            }
                            catch
                            {

                            }
                        }

                        ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                        await Task.Delay(900);
                        ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                        await Task.Delay(900);
                        serviciosgmt.OcultarCampos();
                        await Task.Delay(2900);
                        serviciosgmt.showAlerts = false;
                        // Saves only when none of submarca, colorigen and calorigen contains
                        // "NULL". Otherwise the filled form is reset unsaved after the wait.
                        if (!submarca.Contains("NULL") && !colorigen.Contains("NULL") && !calorigen.Contains("NULL"))
                        {
                            serviciosgmt.Expediente_SaveN();
                        }
                        // Waits a fixed 2.9 seconds here, rather than polling for the new id,
                        // before resetting the form.
                        await Task.Delay(2900);
                        serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                        await Task.Delay(2900);

                    }
                }
            }
        }
        catch
        {

        }
        inAutoSave = true;
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
        {
            IkeReload();
        }
    }
    /// <summary>
    /// Runs GetExpCotizado for the expediente and returns its table, or an empty table when the
    /// first cell of the first row prints as empty text. A DBNull cell prints as empty too, so a
    /// null first cell also counts as no result. Callers go on only when rows remain.
    /// </summary>
    private DataTable ValidarCotizado(string sExp)
    {
        var oCapaNegocio = new CapaDeNegocio.CapaDeNegocio();
        oCapaNegocio.dataCommand = new Dictionary<string, object>();

        oCapaNegocio.dataCommand.Add("sExp", sExp);

        oCapaNegocio.commandText = "GetExpCotizado";

        var dtdata = oCapaNegocio.ProcesarSolicitudes();
        if (dtdata.Rows.Count > 0)
        {
            if (dtdata.Rows[0][0].ToString() == null || dtdata.Rows[0][0].ToString() == "")
            {
                dtdata = new DataTable();
            }
        }
        return dtdata;
    }
    /// <summary>
    /// Auto routine for client 29. It lists rows in #infoServicioERP whose sixth cell contains a
    /// fixed text and requires both a quote row from GetExpCotizado and the database go-ahead. It
    /// then fills the form from the opened record as the manual 7/29 routine does, adds the cost
    /// from the quote, and saves when the make and the origin municipality are not "NULL".
    /// </summary>
    private async void BanAutoCaptura()
    {
        inAutoSave = false;
        try
        {
            // #usuario is the login field checked for clients 7 and 29.
            var ve = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#usuario\").length");
            if (ve == "0")
            {
                enviarMensaje = true;
                SesionBotPortales("0");
            }
            else
            {
                SesionBotPortales("1");
            }
            // The seventh cell gives the expediente, and rows that throw are skipped inside the
            // script.
            var expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelector(\"#infoServicioERP\").querySelector(\"table\").querySelector(\"tbody\").querySelectorAll(\"tr\").forEach(items=>{try{if(items.querySelectorAll(\"td\")[5].innerText.includes(\"BANORTE\")){expedientes.push(items.querySelectorAll(\"td\")[6].innerText);}}catch(ex){}});JSON.stringify(expedientes);");
            await Task.Delay(1500);
            var listItems = JArray.Parse(expedientes.Replace("\\", ""));
            if (listItems.Count > 0)
            {
                foreach (var item in listItems)
                {
                    var expCheck = (string)item;
                    // The quote check comes first, so an expediente without a usable
                    // GetExpCotizado row is skipped before the database is asked.
                    var dtval = ValidarCotizado(expCheck);
                    if (dtval.Rows.Count > 0)
                    {
                        var dt = validateFixExpediente(expCheck);
                        // The database go-ahead is also needed, after the quote check has passed.
                        if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                        {
                            Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                            var expedienteP = expCheck;
                            ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;

                            // Opens the record with the same exact match on the seventh cell as
                            // the manual routine, clicking the first element of the sixteenth
                            // cell.
                            var jss = "document.querySelector(\"#infoServicioERP\").querySelector(\"table\").querySelector(\"tbody\").querySelectorAll(\"tr\").forEach(item=>{if(item.querySelectorAll(\"td\")[6].innerText == " + JsString(expedienteP) + "){item.querySelectorAll(\"td\")[15].querySelectorAll(\"*\")[0].click();}});";
                            await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                            await Task.Delay(3000);

                            var nombreCoordinador = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreCoordinador\").value");
                            var armadora = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#armadora\").value");
                            var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#modelo\").value");
                            var anio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#anio\").value");
                            var editarColor = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"span[ng-if='!editarColor']\").innerText");
                            var placas = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#placas\").value");
                            var numSerie = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#numSerie\").value");

                            var delegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.delegacionMunicipio'\").value");
                            var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.colonia'\").value");
                            var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.calle'\").value");
                            var numeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.numeroInterior'\").value");
                            var referenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.referenciasAdicionales'\").value");

                            var ddelegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.delegacionMunicipio'\").value");
                            var dcolonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.colonia'\").value");
                            var dcalle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.calle'\").value");
                            var dnumeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.numeroInterior'\").value");
                            var dreferenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.referenciasAdicionales'\").value");

                            var nombreUsuario = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreUsuario\").value");
                            var telefono = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#telefonoUsuario\").value");

                            ((Entry)serviciosgmt.FindByName("Pentry_costo")).Text = dtval.Rows[0]["ban_costo"].ToString();
                            // The cost entry set just above takes ban_costo from the quote row.
                            // The rest of the mapping repeats the manual 7/29 routine.
                            serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                            ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                            ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = nombreCoordinador;
                            serviciosgmt.SeleccionItems("Pentry_brand_id", armadora);
                            ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Text = modelo;
                            serviciosgmt.SeleccionItems("Pentry_modelo", anio);
                            serviciosgmt.SeleccionItems("Pentry_color", editarColor);
                            ((Entry)serviciosgmt.FindByName("Pentry_placa")).Text = placas;
                            ((Entry)serviciosgmt.FindByName("Pentry_vin")).Text = numSerie;
                            serviciosgmt.SeleccionItems("Pentry_municipio_dx", delegacionMunicipio);
                            ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
                            ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
                            ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = numeroInterior;
                            ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = referenciasAdicionales;
                            serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", ddelegacionMunicipio);
                            ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = dcolonia;
                            ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = dcalle;
                            ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = dnumeroInterior;
                            ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = dreferenciasAdicionales;
                            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = nombreUsuario;
                            ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = telefono;

                            // The link in #headingTwo3_36 is clicked after filling, and 3 seconds
                            // pass before the focus steps.
                            await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#headingTwo3_36\").querySelector(\"a\").click()");
                            await Task.Delay(3000);
                            ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                            await Task.Delay(900);
                            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                            await Task.Delay(900);
                            serviciosgmt.OcultarCampos();
                            await Task.Delay(2900);
                            serviciosgmt.showAlerts = false;
                            // This is an exact comparison with "NULL", so a make or municipality
                            // that only contains NULL among other text still saves.
                            if (armadora != "NULL" && delegacionMunicipio != "NULL")
                            {
                                serviciosgmt.Expediente_SaveN();
                            }
                            await Task.Delay(2900);
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                        }
                    }
                }
            }
        }
        catch
        {

        }
        inAutoSave = true;
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
        {
            IkeReload();
        }
    }
    /// <summary>
    /// Auto routine for client 7. It follows the client 29 flow with a different filter text in the
    /// sixth cell and reads one extra field, #campoC1372.
    /// </summary>
    private async void MultiAutoCaptura()
    {
        inAutoSave = false;
        try
        {
            var ve = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#usuario\").length");
            if (ve == "0")
            {
                enviarMensaje = true;
                SesionBotPortales("0");
            }
            else
            {
                SesionBotPortales("1");
            }
            // Same listing rule as for client 29, with this client's own filter text in the sixth
            // cell.
            var expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelector(\"#infoServicioERP\").querySelector(\"table\").querySelector(\"tbody\").querySelectorAll(\"tr\").forEach(items=>{try{if(items.querySelectorAll(\"td\")[5].innerText.includes(\"BBVA\")){expedientes.push(items.querySelectorAll(\"td\")[6].innerText);}}catch(ex){}});JSON.stringify(expedientes);");
            await Task.Delay(1500);
            var listItems = JArray.Parse(expedientes.Replace("\\", ""));
            if (listItems.Count > 0)
            {
                foreach (var item in listItems)
                {
                    var expCheck = (string)item;
                     var dtval = ValidarCotizado(expCheck);
                     if (dtval.Rows.Count > 0)
                     {
                        var dt = validateFixExpediente(expCheck);
                        if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                        {
                            Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                            ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;

                            var jss = "document.querySelector(\"#infoServicioERP\").querySelector(\"table\").querySelector(\"tbody\").querySelectorAll(\"tr\").forEach(item=>{if(item.querySelectorAll(\"td\")[6].innerText == " + JsString(expCheck) + "){item.querySelectorAll(\"td\")[15].querySelectorAll(\"*\")[0].click();}});";
                            await navegadorwebgmt.EvaluateJavaScriptAsync(jss);
                            await Task.Delay(3000);

                            var nombreCoordinador = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreCoordinador\").value");
                            var armadora = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#armadora\").value");
                            var modelo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#modelo\").value");
                            var anio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#anio\").value");
                            var editarColor = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"span[ng-if='!editarColor']\").innerText");
                            var placas = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#placas\").value");
                            var numSerie = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#numSerie\").value");

                            var delegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.delegacionMunicipio'\").value");
                            var colonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.colonia'\").value");
                            var calle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.calle'\").value");
                            var numeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.numeroInterior'\").value");
                            var referenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='origen.referenciasAdicionales'\").value");

                            var ddelegacionMunicipio = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.delegacionMunicipio'\").value");
                            var dcolonia = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.colonia'\").value");
                            var dcalle = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.calle'\").value");
                            var dnumeroInterior = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.numeroInterior'\").value");
                            var dreferenciasAdicionales = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"input[id='destino.referenciasAdicionales'\").value");

                            var nombreUsuario = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#nombreUsuario\").value");
                            var telefono = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#telefonoUsuario\").value");


                            // When #campoC1372 holds a value other than "NULL" in any letter case,
                            // that value goes to sExtras and the quote's ban_costo to damnt.
                            // Otherwise both keep their previous values. Pentry_costo is not set
                            // for this client.
                            var sOtroDatos = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#campoC1372\").value");
                            if (sOtroDatos != null && sOtroDatos.ToUpper() != "NULL")
                            {
                                serviciosgmt.sExtras = sOtroDatos;
                                serviciosgmt.damnt = dtval.Rows[0]["ban_costo"].ToString();
                            }

                            serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                            ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                            ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = nombreCoordinador;
                            serviciosgmt.SeleccionItems("Pentry_brand_id", armadora);
                            ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Text = modelo;
                            serviciosgmt.SeleccionItems("Pentry_modelo", anio);
                            serviciosgmt.SeleccionItems("Pentry_color", editarColor);
                            ((Entry)serviciosgmt.FindByName("Pentry_placa")).Text = placas;
                            ((Entry)serviciosgmt.FindByName("Pentry_vin")).Text = numSerie;
                            serviciosgmt.SeleccionItems("Pentry_municipio_dx", delegacionMunicipio);
                            ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = colonia;
                            ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = calle;
                            ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = numeroInterior;
                            ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = referenciasAdicionales;
                            serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", ddelegacionMunicipio);
                            ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = dcolonia;
                            ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = dcalle;
                            ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = dnumeroInterior;
                            ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = dreferenciasAdicionales;
                            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = nombreUsuario;
                            ((Entry)serviciosgmt.FindByName("Pentry_contacto")).Text = telefono;

                            await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelector(\"#headingTwo3_36\").querySelector(\"a\").click()");
                            await Task.Delay(3000);
                            ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                            await Task.Delay(900);
                            ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                            // Here the pause after focusing the holder is 1 second, not 0.9.
                            await Task.Delay(1000);
                            serviciosgmt.OcultarCampos();
                            await Task.Delay(2900);
                            serviciosgmt.showAlerts = false;
                            if (armadora != "NULL" && delegacionMunicipio != "NULL")
                            {
                                serviciosgmt.Expediente_SaveN();
                            }
                            await Task.Delay(2900);
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                        }
                    }
                }
            }
        }
        catch
        {

        }
        inAutoSave = true;
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
        {
            IkeReload();
        }
    }
    /// <summary>
    /// Auto routine for client 9, which also tests inAutoSave inside itself. It lists the
    /// expediente links in rows marked .panel-inprogress.row. For each one the database accepts, it
    /// resets the form, opens the request and fills it by the manual client 9 rules, then saves
    /// when neither the trimmed vehicle text nor the origin contains "NULL".
    /// </summary>
    private async void IkeAutoCaptura()
    {
        try
        {
            // When the flag is already false the body is skipped, but the finally still runs and
            // sets it back to true.
            if (inAutoSave)
            {
                // Cleared only after the test passes. A second call made before this line has run
                // finds the flag still true.
                inAutoSave = false;
                // #username is this portal's login field.
                var ve = await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"#username\").length");
                if (ve == "0")
                {
                    enviarMensaje = true;
                    SesionBotPortales("0");
                }
                else
                {
                    SesionBotPortales("1");
                }
                // Every in-progress row is listed with no further filter, so the database check
                // below decides which ones are captured.
                var expedientes = await navegadorwebgmt.EvaluateJavaScriptAsync("var expedientes = [];document.querySelectorAll(\".panel-inprogress.row\").forEach(items=>{expedientes.push(items.querySelector(\"a[class='id-expedient ng-binding']\").innerText);});JSON.stringify(expedientes);");
                await Task.Delay(600);
                // Parsed after a 0.6-second pause, with the same backslash removal as the other
                // lists.
                var listItems = JArray.Parse(expedientes.Replace("\\", ""));
                if (listItems.Count > 0)
                {
                    foreach (var item in listItems)
                    {
                        var expCheck = (string)item;
                        var dt = validateFixExpediente(expCheck);
                        if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["Nuevo"].ToString()) == 0)
                        {
                            Button nuevobtn = (Button)serviciosgmt.FindByName("nuevobtn");
                            serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                            await Task.Delay(2900);
                            ((Entry)serviciosgmt.FindByName("sExpediente")).Text = expCheck;
                            // portalIA is read again after the reset, as in the client 4 and 16
                            // auto routines.
                            if (((Switch)serviciosgmt.FindByName("portalIA")).IsToggled)
                            {
                                var click = "document.querySelectorAll(\"a[class='id-expedient ng-binding']\").forEach(items=>{if(items.innerText == " + JsString(expCheck) + "){items.click();}});";
                                await navegadorwebgmt.EvaluateJavaScriptAsync(click);
                                await Task.Delay(600);

                                var vehiculo = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[0].innerText");
                                var placa = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[1].innerText");
                                var titular = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[2].innerText");
                                var cuenta = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[3].innerText");
                                var dolly = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[0].querySelectorAll(\".ng-binding\")[7].innerText");

                                var origen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[0].innerText");
                                var latorigen = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[3].innerText");
                                var destino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[4].innerText");
                                var latdestino = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[9].innerText");

                                var referencias = await navegadorwebgmt.EvaluateJavaScriptAsync("document.getElementById(" + JsString("grua" + expCheck) + ").querySelectorAll(\".tab-pane\")[1].querySelectorAll(\".ng-binding\")[2].innerText");

                                var palabrasori = origen.Split(' ').ToList().Where(item => item.Contains('\uFFFD')); ;
                                var palabrasdes = destino.Split(' ').ToList().Where(item => item.Contains('\uFFFD'));
                                if (palabrasori.Count() > 0)
                                {
                                    foreach (var item1 in palabrasori)
                                    {
                                        var palabra = item1;
                                        try
                                        {
                                            var correccion = await SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                                            origen = origen.Replace(palabra, correccion);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }

                                if (palabrasdes.Count() > 0)
                                {
                                    foreach (var item1 in palabrasdes)
                                    {
                                        var palabra = item1;
                                        try
                                        {
                                            var correccion = await SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                                            destino = destino.Replace(palabra, correccion);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }

                                serviciosgmt.SeleccionItems("sSubClient", cuenta.Replace("PRIMERO SEGUROS","PRIEMROS SEGUROS "));
                                if (referencias.Contains("CITA"))
                                {
                                    serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "CITA");
                                }
                                else
                                {
                                    serviciosgmt.SeleccionItems("Pentry_tiempo_arribo_id", "60");
                                }
                                serviciosgmt.SeleccionItems("Pentry_brand_id", vehiculo);
                                serviciosgmt.SeleccionItems("Pentry_modelo", vehiculo);
                                serviciosgmt.SeleccionItems("Pentry_color", vehiculo);
                                serviciosgmt.SeleccionItems("Pentry_municipio_dx", origen);
                                serviciosgmt.SeleccionItems("Pentry_d_municipio_dx", destino);
                                ((Entry)serviciosgmt.FindByName("Pentry_falla")).Text = "MECANICA";
                                ((Entry)serviciosgmt.FindByName("Pentry_autoriza")).Text = "PORTAL";
                                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedIndex > 0 ? vehiculo.Replace(((Brands)((Picker)serviciosgmt.FindByName("Pentry_brand_id")).SelectedItem).brand_dx, "") : vehiculo;
                                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_modelo")).SelectedIndex > 0 ? vehiculo.Replace(((Años)((Picker)serviciosgmt.FindByName("Pentry_modelo")).SelectedItem).entry_modelo, "") : vehiculo;
                                vehiculo = ((Picker)serviciosgmt.FindByName("Pentry_color")).SelectedIndex > 0 ? vehiculo.Replace(((Colores)((Picker)serviciosgmt.FindByName("Pentry_color")).SelectedItem).color_dx, "") : vehiculo;
                                serviciosgmt.SeleccionItemsEntry("Pentry_vehiculo", vehiculo.Replace("AUTO", ""));
                                ((Entry)serviciosgmt.FindByName("Pentry_placa")).Text = placa;
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Text = titular;
                                ((Entry)serviciosgmt.FindByName("Pentry_ubicacion")).Text = latorigen;
                                ((Entry)serviciosgmt.FindByName("Pentry_destino")).Text = latdestino;


                                // Colony, street and number are parsed by the manual client 9
                                // rules, including the exception raised when the address has too
                                // few comma parts.
                                var corigen = origen.Split(',')[1].Contains("COL.") ? origen.Split(',')[1].Replace("COL. ", "") : origen.Split(',')[2].Contains("COL.") ? origen.Split(',')[2].Replace("COL. ", "") : origen;
                                var cdestino = destino.Split(',')[1].Contains("COL.") ? destino.Split(',')[1].Replace("COL. ", "") : destino.Split(',')[2].Contains("COL.") ? destino.Split(',')[2].Replace("COL. ", "") : destino;
                                if (corigen.Contains("SIN NOMBRE"))
                                {
                                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = corigen;
                                }
                                else
                                {
                                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = corigen.Contains("DEL. O MUN.") ? corigen.Substring(0, corigen.IndexOf("DEL. O MUN.")) : corigen;
                                }
                                if (cdestino.Contains("SIN NOMBRE"))
                                {
                                    ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = cdestino;
                                }
                                else
                                {
                                    ((Entry)serviciosgmt.FindByName("Pentry_d_colonia_dx")).Text = cdestino.Contains("DEL. O MUN.") ? cdestino.Substring(0, cdestino.IndexOf("DEL. O MUN.")) : cdestino;
                                }
                                var vorigen = origen.Split(',')[1].Contains("COL.") ? origen.Split(',')[0].Split(' ')[origen.Split(',')[0].Split(' ').Length - 1] : origen.Split(',')[2].Contains("COL.") ? origen.Split(',')[1].Split(' ')[origen.Split(',')[1].Split(' ').Length - 1] : "";
                                var co = false;
                                for (int i = 0; i < 10; i++)
                                {
                                    if (vorigen.Contains(i.ToString()))
                                    {
                                        co = true;
                                    }
                                }
                                var callO = origen.Split(',')[1].Contains("COL.") ? co ? origen.Split(',')[0].Replace(vorigen, "") : origen.Split(',')[0] : origen.Split(',')[2].Contains("COL.") ? co ? origen.Split(',')[1].Replace(vorigen, "") : origen.Split(',')[1] : "";
                                ((Entry)serviciosgmt.FindByName("Pentry_calle_dx")).Text = callO;
                                ((Entry)serviciosgmt.FindByName("Pentry_num")).Text = co ? Regex.Replace(vorigen, @"\D", "") : "0";
                                // When no digit is found, the destination number is set to empty
                                // text here, where the manual client 9 routine uses "0".
                                var vdestino = destino.Split(',')[1].Contains("COL.") ? destino.Split(',')[0].Split(' ')[destino.Split(',')[0].Split(' ').Length - 1] : destino.Split(',')[2].Contains("COL.") ? destino.Split(',')[1].Split(' ')[destino.Split(',')[1].Split(' ').Length - 1] : "";
                                var cd = false;
                                for (int i = 0; i < 10; i++)
                                {
                                    if (vdestino.Contains(i.ToString()))
                                    {
                                        cd = true;
                                    }
                                }
                                var calld = destino.Split(',')[1].Contains("COL.") ? cd ? destino.Split(',')[0].Replace(vdestino, "") : destino.Split(',')[0] : destino.Split(',')[2].Contains("COL.") ? cd ? destino.Split(',')[1].Replace(vdestino, "") : destino.Split(',')[1] : "";
                                ((Entry)serviciosgmt.FindByName("Pentry_d_calle_dx")).Text = calld;
                                ((Entry)serviciosgmt.FindByName("Pentry_d_num")).Text = cd ? Regex.Replace(vdestino, @"\D", "") : "";
                                if (dolly.Contains("DOLLY"))
                                {
                                    ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text = "**DOLLY** " + ((Entry)serviciosgmt.FindByName("Pentry_colonia_dx")).Text;
                                }

                                // The request link is clicked again before the focus steps and the
                                // save, not after OcultarCampos as in the manual routine.
                                await navegadorwebgmt.EvaluateJavaScriptAsync("document.querySelectorAll(\"a[class='id-expedient ng-binding']\").forEach(items=>{if(items.innerText == " + JsString(expCheck) + "){items.click();}});");
                                ((Entry)serviciosgmt.FindByName("Pentry_vehiculo")).Focus();
                                await Task.Delay(900);
                                ((Entry)serviciosgmt.FindByName("Pentry_titular")).Focus();
                                await Task.Delay(900);
                                serviciosgmt.OcultarCampos();

                                await Task.Delay(2900);
                                serviciosgmt.showAlerts = false;
                                // vehiculo here is the text left after the brand, year, colour and
                                // "AUTO" cuts.
                                if (!vehiculo.Contains("NULL") && !origen.Contains("NULL"))
                                {
                                    serviciosgmt.Expediente_SaveN();
                                }
                                await Task.Delay(2900);
                                serviciosgmt.nuevobtn_Clicked(nuevobtn, new EventArgs());
                                await Task.Delay(2900);
                            }
                        }
                    }
                    // Returns once the list is done; the finally below still runs.
                    return;
                }
            }
            return;
        }
        catch (Exception ex)
        {
            var ss = ex.Message;
        }
        finally
        {
            inAutoSave = true;
            // Same 27-second reload rule as the other auto routines. Because it sits in the
            // finally, it also follows the early returns and any caught exception.
            if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRefresh).TotalSeconds >= 27)
            {
                IkeReload();
            }
        }
    }
}
