using CalendarView.MAUI;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using static System.Net.Mime.MediaTypeNames;
#if WINDOWS
using WinRT.Interop;
#endif
namespace DraveTra.Servicios;
public partial class ServociosDorbeno : ContentPage
{
    private void Pentry_d_colonia_dx_TextChanged(object sender, TextChangedEventArgs e)
    {
        
        ((AbsoluteLayout)Pentry_d_colonia_dx.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_d_colonia_dx.Parent).Height;
        ((AbsoluteLayout)Pentry_d_colonia_dx.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_d_colonia_dx.Parent).Width;
        ((HorizontalStackLayout)Pentry_d_colonia_dx.Parent.Parent).ZIndex = 10;

        string texto = e.NewTextValue; // Acceso directo al texto nuevo

        if (string.IsNullOrEmpty(texto))
        {
            try { Pentry_d_coloniaColl.IsVisible = false; } catch { }
            return;
        }
        try
        {
            var filtrados = sugerenciasColoniaDestino
                .Where(s => s.colony_dx.Contains(texto, StringComparison.OrdinalIgnoreCase))
                .ToList();

            List<Colonies> cutList = new List<Colonies>();
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Colonies col = new Colonies();
                    col.colony_dx = filtrados[i].colony_dx;
                    col.colony_id = filtrados[i].colony_id;
                    cutList.Add(col);
                }
                catch { }
            }

            Pentry_d_coloniaColl.ItemsSource = cutList;
            Pentry_d_coloniaColl.IsVisible = cutList.Any();
            if (Pentry_d_coloniaColl.IsVisible)
            {
                Pentry_d_coloniaColl.SelectedItem = cutList[0];
            }
        }
        catch
        {
        }
        if (Pentry_d_colonia_dx.Text != "" && Pentry_d_colonia_dx.Text != null)
        {
            try
            {
                List<Colonies> TargetDeviceList = sugerenciasColoniaDestino.Where(s => s.colony_dx == texto).ToList();
                if (TargetDeviceList.Count > 0)
                {
                    Pentry_d_colonia_dx.BindingContext = TargetDeviceList[0];
                }
                

            }
            catch { }
        }

    }

    public void Pentry_d_colonia_dx_Completed(object sender, EventArgs e)
    {
        sugerenciasCalleDestino = new List<Streets>();
        sugerenciasCalleDestino.Clear();
        try
        {
            if (((Colonies)Pentry_d_colonia_dx.BindingContext) != null)
            {
                CapaDeNegocio.CapaDeNegocio Cdn = new()
                {
                    dataCommand = new()
                };
                string iColony = ((Colonies)Pentry_d_colonia_dx.BindingContext).colony_id;
                Cdn.dataCommand.Add("iColony",iColony);
                Cdn.commandText = "getstreets";
                DataTable DataTable = Cdn.ProcesarSolicitudes();
                if (DataTable.Rows.Count > 0)
                {
                    foreach(DataRow row in DataTable.Rows)
                    {
                        Streets street = new Streets();
                        street.street_id = row["street_id"].ToString();
                        street.street_dx = row["street_dx"].ToString();
                        sugerenciasCalleDestino.Add(street);
                    }
                }
            }
        }
        catch { }
        
    }

    private void Pentry_d_calle_dx_TextChanged(object sender, TextChangedEventArgs e)
    {

        ((AbsoluteLayout)Pentry_d_calle_dx.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_d_calle_dx.Parent).Height;
        ((AbsoluteLayout)Pentry_d_calle_dx.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_d_calle_dx.Parent).Width;
        ((HorizontalStackLayout)Pentry_d_calle_dx.Parent.Parent).ZIndex = 10;

        string texto = e.NewTextValue; // Acceso directo al texto nuevo

        if (string.IsNullOrEmpty(texto))
        {
            try { Pentry_d_calleColl.IsVisible = false; } catch { }
            return;
        }
        try
        {
            var filtrados = sugerenciasCalleDestino
                .Where(s => s.street_dx.Contains(texto, StringComparison.OrdinalIgnoreCase))
                .ToList();

            List<Streets> cutList = new List<Streets>();
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Streets col = new Streets();
                    col.street_dx = filtrados[i].street_dx;
                    col.street_id = filtrados[i].street_id;
                    cutList.Add(col);
                }
                catch { }
            }

            Pentry_d_calleColl.ItemsSource = cutList;
            Pentry_d_calleColl.IsVisible = cutList.Any();
            if (Pentry_d_calleColl.IsVisible)
            {
                Pentry_d_calleColl.SelectedItem = cutList[0];
            }
        }
        catch
        {
        }
        if (Pentry_d_calle_dx.Text != "" && Pentry_d_calle_dx.Text != null)
        {
            try
            {
                List<Streets> TargetDeviceList = sugerenciasCalleDestino.Where(s => s.street_dx == texto).ToList();
                if (TargetDeviceList.Count > 0)
                {
                    Pentry_d_calle_dx.BindingContext = TargetDeviceList[0];
                }


            }
            catch { }
        }

    }
    private void Pentry_d_colonia_Tapped(object sender, EventArgs e)
    {
        Pentry_d_colonia_dx.Text = ((Colonies)Pentry_d_coloniaColl.SelectedItem).colony_dx;
        Pentry_d_colonia_dx.BindingContext = (Colonies)Pentry_d_coloniaColl.SelectedItem;
        try
        {
            Pentry_d_coloniaColl.IsVisible = false;
        }
        catch { }
        Pentry_d_colonia_dx_Completed(Pentry_d_coloniaColl, new EventArgs());

    }
    private void Pentry_d_calle_Tapped(object sender, EventArgs e)
    {
        Pentry_d_calle_dx.Text = ((Streets)Pentry_d_calleColl.SelectedItem).street_dx;
        Pentry_d_calle_dx.BindingContext = (Streets)Pentry_d_calleColl.SelectedItem;
        try
        {
            Pentry_d_calleColl.IsVisible = false;
        }
        catch { }
      

    }

    #region Fallas Utilieries
    private void Falla_Tapped(object sender, EventArgs e)
    {
        Pentry_falla.BindingContext = ((Fallas)Pentry_FallaColl.SelectedItem).fail_id;
        Pentry_falla.Text = ((Fallas)Pentry_FallaColl.SelectedItem).fail_dx;
        try
        {
            Pentry_FallaColl.IsVisible = false;
        }
        catch { }
    }
    private void pentry_falla_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_falla.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_falla.Parent).Height;
        ((AbsoluteLayout)Pentry_falla.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_falla.Parent).Width;
        ((VerticalStackLayout)Pentry_falla.Parent.Parent.Parent).ZIndex = 10;


        string texto = e.NewTextValue; // Acceso directo al texto nuevo

        if (string.IsNullOrEmpty(texto))
        {
            Pentry_FallaColl.IsVisible = false;
            return;
        }

        var filtrados = sugerenciasFalla
            .Where(s => s.fail_dx.Contains(texto, StringComparison.OrdinalIgnoreCase))
            .ToList();

        Pentry_FallaColl.ItemsSource = filtrados;
        Pentry_FallaColl.IsVisible = filtrados.Any();
        if (Pentry_FallaColl.IsVisible)
        {
            Pentry_FallaColl.SelectedItem = filtrados[0];
        }
    }
    public void EnviarAtrasControls()
    {
        try { Pentry_FallaColl.IsVisible = false; ((VerticalStackLayout)Pentry_falla.Parent.Parent.Parent).ZIndex = -10; } catch { }
        try { GruaColl.IsVisible = false;((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent).ZIndex = -10; ((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent.Parent).ZIndex = -10; } catch { }
        try { Pentry_vehiculoColl.IsVisible = false; ((VerticalStackLayout)Pentry_vehiculo.Parent.Parent.Parent).ZIndex = -10; } catch { }
        try { OperadorColl.IsVisible = false; ((VerticalStackLayout)Pentry_operador_id.Parent.Parent.Parent).ZIndex = -10; } catch { }
        try { ((VerticalStackLayout)Pentry_autoriza.Parent.Parent.Parent).ZIndex = -10; autorizacoll.IsVisible = false; } catch { }
        try { Pentry_d_calleColl.IsVisible = false; ((HorizontalStackLayout)Pentry_d_calle_dx.Parent.Parent).ZIndex = -10; } catch { }
        try { Pentry_calleColl.IsVisible = false; ((HorizontalStackLayout)Pentry_calle_dx.Parent.Parent).ZIndex = -10; } catch { }
        try { Pentry_coloniaColl.IsVisible = false; ((HorizontalStackLayout)Pentry_colonia_dx.Parent.Parent).ZIndex = -10; } catch { }
        try { Pentry_d_coloniaColl.IsVisible = false; ((HorizontalStackLayout)Pentry_d_colonia_dx.Parent.Parent).ZIndex = -10; } catch { }
    }
    #endregion
    private void pentry_falla_Unfocused(object sender, EventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_falla.Text))
        {
            Pentry_falla.Text = Pentry_falla.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if(Pentry_FallaColl.SelectedItem == null)
            {
                Pentry_FallaColl.IsVisible = false;
                ((VerticalStackLayout)Pentry_falla.Parent.Parent.Parent).ZIndex = -10;
            }
        }
        catch { }
        return;
    }
    #region CONECTORES

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        Pentry_autoriza.Text = ((Autorizacion)autorizacoll.SelectedItem).auth_fullname;
        try
        {
            autorizacoll.IsVisible = false;
        }
        catch { }
        await Task.Delay(300);
        autorizacoll.IsVisible = false;
    }

    private void Pentry_autoriza_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_autoriza.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_autoriza.Parent).Height;
        ((AbsoluteLayout)Pentry_autoriza.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_autoriza.Parent).Width;
        ((VerticalStackLayout)Pentry_autoriza.Parent.Parent.Parent).ZIndex = 10;

        try
        {

            string texto = e.NewTextValue; // Acceso directo al texto nuevo

            if (string.IsNullOrEmpty(texto))
            {
                try { autorizacoll.IsVisible = false; } catch { }
                return;
            }
            var filtrados = sugerenciasAutoriza
                .Where(s => s.auth_fullname.Contains(texto, StringComparison.OrdinalIgnoreCase))
                .ToList();

            List<Autorizacion> cutList = new List<Autorizacion>();
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Autorizacion auth = new Autorizacion();
                    auth.auth_fullname = filtrados[i].auth_fullname;
                    cutList.Add(auth);
                }
                catch { }
            }
            autorizacoll.ItemsSource = cutList;
            autorizacoll.SelectedItem = cutList[0];
            autorizacoll.IsVisible = true;
        }
        catch
        { }
        

        
        
    }
    #endregion
    #region OPERADOR

    private void GetOperatorList()
    {
        CapaDeNegocio.CapaDeNegocio Cdn = new();
        Cdn.commandText = "getOperatorsList";
        DataTable DataTable = Cdn.ProcesarSolicitudes();
        if (DataTable.Rows.Count > 0)
        {
            sugerenciaOperadores = new List<Operadores>();
            foreach (DataRow row in DataTable.Rows)
            {
                Operadores op = new Operadores();
                op.emp_id = row["emp_id"].ToString();
                op.emp_showname = row["emp_showname"].ToString();
                sugerenciaOperadores.Add(op);
            }

        }
        GetPows();
    }
    private void GetPows()
    {
        CapaDeNegocio.CapaDeNegocio Cdn = new();
        Cdn.commandText = "getPows";
        DataTable DataTable = Cdn.ProcesarSolicitudes();
        if (DataTable.Rows.Count > 0)
        {
            sugerenciaGruas = new List<Gruas>();
            foreach (DataRow row in DataTable.Rows)
            {
                Gruas TempPow = new Gruas();
                TempPow.veh_id = row["veh_id"].ToString();
                TempPow.veh_economy = row["veh_economy"].ToString();
                TempPow.veh_id = row["veh_id"].ToString();
                sugerenciaGruas.Add(TempPow);
            }

        }
    }
    private void GetOperatorPow()
    {
        CapaDeNegocio.CapaDeNegocio Cdn = new();
        Cdn.commandText = "getOperatorPow";
        Cdn.dataCommand = new();
        Cdn.dataCommand.Add("iOId", ((Operadores)Pentry_operador_id.BindingContext).emp_id);
        DataTable DataTable = Cdn.ProcesarSolicitudes();

        if (DataTable.Rows.Count > 0)
        {
            Pentry_veh_id.Text = DataTable.Rows[0]["veh_economy"].ToString();

        }
    }
    private void Operador_Tapped(object sender, EventArgs e)
    {

        Pentry_operador_id.Text = ((Operadores)OperadorColl.SelectedItem).emp_showname;
        Pentry_operador_id.BindingContext = (Operadores)OperadorColl.SelectedItem;
        OperadorColl.IsVisible = false;
        GetOperatorPow();
    }

    private void Pentry_operador_id_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_operador_id.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_operador_id.Parent).Height;
        ((AbsoluteLayout)Pentry_operador_id.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_operador_id.Parent).Width;
        ((VerticalStackLayout)Pentry_operador_id.Parent.Parent.Parent).ZIndex = 10;
        ((VerticalStackLayout)Pentry_operador_id.Parent.Parent.Parent.Parent).ZIndex = 10;

        try
        {
            string Texto = e.NewTextValue;
            if (string.IsNullOrEmpty(Texto))
            {
                OperadorColl.IsVisible = false;
                return;
            }

            var filtrados = sugerenciaOperadores
                .Where(s => s.emp_showname.Contains(Texto, StringComparison.OrdinalIgnoreCase))
                .ToList();
            OperadorColl.ItemsSource = filtrados;
            OperadorColl.IsVisible = filtrados.Any();
            if (OperadorColl.IsVisible)
            {
                OperadorColl.SelectedItem = filtrados[0];
            }
            if (Pentry_operador_id.Text != "" && Pentry_operador_id.Text != null)
            {
                List<Operadores> TargetDeviceList = sugerenciaOperadores.Where(s => s.emp_showname == Texto).ToList();

                if (TargetDeviceList.Count == 0)
                {
                    TargetDeviceList = sugerenciaOperadores.Where(s => s.emp_id == Texto).ToList();
                }

                if (TargetDeviceList.Count > 0)
                {
                    Pentry_operador_id.BindingContext = TargetDeviceList[0];
                    Pentry_operador_id_Completed(Pentry_d_colonia_dx, new EventArgs());
                }

            }
        }
        catch { }
    }

    private void Pentry_operador_id_Completed(object sender, EventArgs e)
    {
        if(Pentry_operador_id.Text != "")
        {
            GetOperatorPow();
        }
    }
    #endregion

    #region UTILIERIAS
    private void Grua_Tapped(object sender, EventArgs e)
    {
        Pentry_veh_id.Text = ((Gruas)GruaColl.SelectedItem).veh_economy;
        GruaColl.IsVisible = false;
       
    }

    private void Pentry_veh_id_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_veh_id.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_veh_id.Parent).Height;
        ((AbsoluteLayout)Pentry_veh_id.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_veh_id.Parent).Width;
        ((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent).ZIndex = 10;
        ((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent.Parent).ZIndex = 10;

        try
        {
            string Texto = e.NewTextValue;
            if (string.IsNullOrEmpty(Texto))
            {
                GruaColl.IsVisible = false;
                return;
            }

            var filtrados = sugerenciaGruas
                .Where(s => s.veh_economy.Contains(Texto, StringComparison.OrdinalIgnoreCase))
                .ToList();
            GruaColl.ItemsSource = filtrados;
            GruaColl.IsVisible = filtrados.Any();
            if (GruaColl.IsVisible)
            {
                GruaColl.SelectedItem = filtrados[0];
            }
        }
        catch { }
    }

    private void Pentry_veh_id_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_veh_id.Text))
        {
            Pentry_veh_id.Text = Pentry_veh_id.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if (GruaColl.SelectedItem == null)
            {
                GruaColl.IsVisible = false;
                ((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent).ZIndex = -10;
                ((VerticalStackLayout)Pentry_veh_id.Parent.Parent.Parent.Parent).ZIndex = -10;
            }
        }
        catch { }
    }
    #endregion

}
