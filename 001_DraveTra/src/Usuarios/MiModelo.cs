/*
 * Defines the data shapes used by the user screens. One is a menu node that holds its own child
 * nodes and raises a change notification whenever its expanded flag is set. The others are a
 * record carrying a client identifier and a pairing of a color with its display name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Security.Cryptography.X509Certificates;
using CapaDeNegocio;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics.Converters;
using Newtonsoft.Json;

namespace DraveTra.Usuarios
{
    /// <summary>
    /// Modelo para los elementos del menú...
    /// </summary>
    public class MiModelo : INotifyPropertyChanged
    {
        public string id { get; set; }
        public string mnu_dx { get; set; }
        public string parent { get; set; }
        public string mnu_name { get; set; }
        /// <summary>
        /// Holds child menu entries of the same type, so a menu can nest to any depth; the
        /// constructor starts it as an empty list so callers can add children without a null check.
        /// </summary>
        public List<MiModelo> SubItems { get; set; }
        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            // The setter notifies on every assignment, even when the value is unchanged, so a
            // bound view re-reads the expand state each time it is set.
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public MiModelo()
        {
            SubItems = new List<MiModelo>();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class DataClient
    {
        public string client_id { get; set; }
    }
    /// <summary>
    /// Clase para obtener los datos del listado de colores...
    /// </summary>
    public class ColoresFondo
    {
        public Microsoft.Maui.Graphics.Color _color { get; set; }
        public string _colorNm { get; set; }
    }
}
