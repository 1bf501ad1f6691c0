/*
 * A content view and a lazily created singleton that keep a small text knowledge base in one zip
 * file on disk. The view's buttons call the singleton to save a text-replacement pair, to add a
 * help note or to delete a pair. Each pair is an entry named by its key plus a tick count, and
 * holds a JSON list of the old text, the new text and the neuron type. Help notes are gathered in
 * one entry named "ayuda". GetZip looks a key up with prefix matches that get looser at each step,
 * and returns the input with the stored replacement applied.
 */
using DraveTra.Usuarios;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DraveTra.Neuronas;

public partial class NeuronasDorbeno : ContentView
{
    /// <summary>
    /// Must be set by whoever creates the view before Loaded fires, because the handler below calls
    /// CreateTaskBarWindow on it.
    /// </summary>
    public Ds_Inicio dsinicio;
    /// <summary>
    /// Keeps the taskbar registration and background setup to the first Loaded event, even if the
    /// event is raised again.
    /// </summary>
    private bool RecargarPagina = true;
    public NeuronasDorbeno()
    {
        InitializeComponent();
    }
    private void neuronasgmt_Loaded(object sender, EventArgs e)
    {
      
        if (RecargarPagina)
        {
            dsinicio.CreateTaskBarWindow(this, "BASE CONOCIMIENTO");
            RecargarPagina = false;
            bconcontent.BackgroundColor = Color.FromRgba(255d, 255d, 255d, 0.5);  
        }

    }

    /// <summary>
    /// Saves a replacement pair when both fields have text; otherwise it shows a red message and
    /// may store the help field as a note.
    /// </summary>
    private void guardar_Clicked(object sender, EventArgs e)
    {
        bool ok = true;
        if (string.IsNullOrEmpty(oldValue.Text) || string.IsNullOrEmpty(newValue.Text))
        {

            infolabel.TextColor = Colors.Red;
            // Picks the message that names which of the two fields is empty.
            infolabel.Text = string.IsNullOrEmpty(oldValue.Text) && string.IsNullOrEmpty(newValue.Text) ? "EL TEXTO VIEJO Y EL NUEVO DEBEN TENER CONTENIDO" : string.IsNullOrEmpty(oldValue.Text) ? "EL TEXTO VIEJO DEBE TENER CONTENIDO" : string.IsNullOrEmpty(newValue.Text) ? "EL TEXTO NUEVO DEBE TENER CONTENIDO" : "";
            ok = false;
        }

        if (ok)
        {
            var proc = Procesamiento_neuronas.instance;
            // Every pair saved from this view gets this type, which is written as text in the
            // third JSON element.
            TipoNeurona tneurona = TipoNeurona.remplaza_texto;
            // SaveZip writes nothing if an entry with the same key already exists, yet the fields
            // below are cleared either way.
            proc.SaveZip(oldValue.Text, newValue.Text, tneurona);
            oldValue.Text = "";
            newValue.Text = "";
        }
        else
        {
            // The help note is saved only on this path, so only when at least one replacement
            // field is empty; the red message stays shown.
            if (!string.IsNullOrEmpty(ayudaClave.Text))
            {
                Procesamiento_neuronas.instance.SaveZip(ayudaClave.Text);
                ayudaClave.Text = "";
                return;
            }
        }
    }

    /// <summary>
    /// Only the old text is needed, because entries are found by their key alone.
    /// </summary>
    private void borrar_Clicked(object sender, EventArgs e)
    {
        bool ok = true;       
        if (string.IsNullOrEmpty(oldValue.Text))
        {
            ok = false;
        }

        if (ok)
        {
            Procesamiento_neuronas.instance.RemoveZip(oldValue.Text);
            oldValue.Text = "";
        }
    }
}

/// <summary>
/// Every public method opens its own FileStream and ZipArchive in Update mode on the fixed path,
/// and disposes them when done, which writes the changes back to the file.
/// </summary>
public class Procesamiento_neuronas
{
    /// <summary>
    /// Only LoadZip assigns this field; the public methods each declare a local archive with the
    /// same name and work on that.
    /// </summary>
    private ZipArchive zfile;
    private static Procesamiento_neuronas  _intance;
    /// <summary>
    /// The first access runs the constructor, and so LoadZip, which creates the folder before any
    /// save or read.
    /// </summary>
    public static Procesamiento_neuronas instance
    {
        get
        {
            if(_intance == null)
            {
                _intance = new Procesamiento_neuronas();
            }
            return _intance;
        }
    }

    private Procesamiento_neuronas()
    {
       LoadZip();
    }
        
    private void LoadZip()
    {
        if(zfile == null)
        {
            
            // Creates the folder so that the FileStream calls in every method can create the zip
            // file inside it.
            if(!Path.Exists("c:\\base conocimiento"))
            {
                Directory.CreateDirectory("c:\\base conocimiento");
            }
            
            string filePath = "c:\\base conocimiento\\neuronas.zip"
;
            using (var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if(File.Exists(filePath))
                {
                    zfile = new ZipArchive(fs, ZipArchiveMode.Update);
                }
                else
                {
                    zfile = new ZipArchive(fs, ZipArchiveMode.Create);
                }
            }
        }
    }


    /// <summary>
    /// The key is oldValue with spaces and dots turned into underscores; for example "Hola mundo."
    /// becomes an entry named "Hola_mundo_" followed by the tick digits, and it holds ["Hola
    /// mundo.","Adiós","remplaza_texto"].
    /// </summary>
    public void SaveZip(string oldValue, string newValue , TipoNeurona tneurona)
    {
        if (!string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue))
        {
            // OpenOrCreate together with Update mode lets the first save start from a missing or
            // empty file.
            using (var fs = new FileStream("c:\\base conocimiento\\neuronas.zip", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (var zfile = new ZipArchive(fs, ZipArchiveMode.Update))
                {

                    // the entry's name is the key followed by DateTime.Now.Ticks (18 digits)
                    var cnmentry = zfile.Entries.FirstOrDefault(nuentry => System.Text.RegularExpressions.Regex.IsMatch(nuentry.Name, "^" + System.Text.RegularExpressions.Regex.Escape(oldValue!.Replace(" ", "_").Replace(".", "_")) + @"\d{18}$"));
                    // The pattern is anchored at both ends, so the key "Hola" does not match
                    // "Hola_mundo_…"; when the exact key exists, the old pair is kept, and
                    // RemoveZip must run first to change it.
                    if (cnmentry == null)
                    {

                        // Disposing the writer flushes the JSON into the entry before the archive
                        // is disposed.
                        using (StreamWriter writer = new StreamWriter(zfile.CreateEntry(oldValue.Replace(" ", "_").Replace(".", "_") + DateTime.Now.Ticks).Open()))
                        {

                            List<string> json = new List<string>() { oldValue, newValue, tneurona.ToString() };

                            writer.Write(JsonConvert.SerializeObject(json));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends a note to the JSON string list held in the single "ayuda" entry, creating the entry
    /// on the first call.
    /// </summary>
    public void SaveZip(string newValue)
    {
        if (!string.IsNullOrEmpty(newValue))
        {
            using (var fs = new FileStream("c:\\base conocimiento\\neuronas.zip", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (var zfile = new ZipArchive(fs, ZipArchiveMode.Update))
                {

                    var cnmentry = zfile.Entries.FirstOrDefault(nuentry => nuentry.Name == "ayuda");
                    if (cnmentry == null)
                    {
                        using (StreamWriter writer = new StreamWriter(zfile.CreateEntry("ayuda").Open()))
                        {

                            List<string> json = new List<string>() { newValue};

                            writer.Write(JsonConvert.SerializeObject(json));
                        }
                    }
                    else
                    {
                        var ayudaentry = zfile.Entries.FirstOrDefault(e => e.Name == "ayuda");
                        List<string> ayudaentryvalues = new List<string>();
                        using (StreamReader reader = new StreamReader(ayudaentry!.Open()))
                        {
                            string json = reader.ReadToEnd();
                            try
                            {
                                // On malformed JSON the exception is swallowed and the empty list
                                // from above is kept; the content "null" yields null, which the
                                // next step handles.
                                ayudaentryvalues = JsonConvert.DeserializeObject<List<string>>(json);
                            }
                            catch { }
                        }

                        if (ayudaentryvalues == null)
                        {
                            ayudaentryvalues = new List<string>() { newValue };
                        }
                        else
                        {
                            ayudaentryvalues.Add(newValue);
                        }

                        // Reopening the entry starts writing at its beginning, over the JSON read
                        // above.
                        using (StreamWriter writer = new StreamWriter(ayudaentry.Open()))
                        {
                            writer.Write(JsonConvert.SerializeObject(ayudaentryvalues));
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Deletes every entry whose name is exactly the normalized key plus 18 digits; when none
    /// matches, the archive is left unchanged.
    /// </summary>
    public void RemoveZip(string oldValue)
    {
        using (FileStream fs = new FileStream("c:\\base conocimiento\\neuronas.zip", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
        {
            using (ZipArchive zfile = new ZipArchive(fs, ZipArchiveMode.Update))
            {

                var cnmentry = zfile.Entries.Where(item => System.Text.RegularExpressions.Regex.IsMatch(item.Name, "^" + System.Text.RegularExpressions.Regex.Escape(oldValue!.Replace(" ", "_").Replace(".", "_")) + @"\d{18}$")).ToList();
                if (cnmentry != null)
                {
                    for(int i = 0 ; i < cnmentry.Count; i++)
                    {
                        // A failed delete is swallowed so that the remaining matches are still
                        // tried.
                        try
                        {
                            cnmentry[i].Delete();
                        }
                        catch (Exception) { }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Returns an empty list when nothing matches; otherwise it returns the stored list with
    /// element 1 replaced by the input text after the substitution.
    /// </summary>
    public List<string> GetZip(string oldValue)
    {
        List<string> result = new List<string>();
        // An empty input skips the search and returns the empty list.
        if (oldValue != "")
        {
            try
            {
                using (FileStream fs = new FileStream("c:\\base conocimiento\\neuronas.zip", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (ZipArchive zfile = new ZipArchive(fs, ZipArchiveMode.Update))
                    {
                        //busqueda completa 
                        var cnmentry = zfile.Entries.FirstOrDefault(item => item.Name.StartsWith(oldValue!.Replace(" ", "_").Replace(".", "_")));
                        if (cnmentry == null && oldValue.Contains(" "))
                        {
                            string palbra1 = oldValue.Split(' ')[0];
                            // Missing words become empty strings, so the input "a b" gives the
                            // first pattern "a_b__", then "a_b_", then "a_b".
                            string palbra2 = oldValue.Split(' ').Length > 1 ? oldValue.Split(' ')[1] : "";
                            string palbra3 = oldValue.Split(' ').Length > 2 ? oldValue.Split(' ')[2] : "";
                            string palbra4 = oldValue.Split(' ').Length > 3 ? oldValue.Split(' ')[3] : "";

                            cnmentry = zfile.Entries.FirstOrDefault(item => item.Name.StartsWith($"{palbra1}_{palbra2}_{palbra3}_{palbra4}"));
                            if (cnmentry == null)
                            {
                                cnmentry = zfile.Entries.FirstOrDefault(item => item.Name.StartsWith($"{palbra1}_{palbra2}_{palbra3}"));
                            }
                            if (cnmentry == null)
                            {
                                cnmentry = zfile.Entries.FirstOrDefault(item => item.Name.StartsWith($"{palbra1}" + "_" + $"{palbra2}"));
                            }
                           
                        }
                        if (cnmentry == null)
                        {
                            // Strips every digit from each entry name, which removes the ticks and
                            // any digits in the key too, then checks whether that remainder begins
                            // the normalized input.
                            cnmentry = zfile.Entries.FirstOrDefault(item => oldValue!.Replace(" ","_").Replace(".","_").StartsWith(System.Text.RegularExpressions.Regex.Replace(item.Name, @"[\d]", string.Empty)));                               
                        }

                        if (cnmentry == null)
                        {
                            // As a last step, each word longer than one character is tested the
                            // same way, and the search stops at the first match.
                            string[] palabrasw = oldValue.Split(' ');
                            for (int i = 0; i < palabrasw.Length ; i++)
                            {
                                string palabras = palabrasw[i];
                                if(palabras.Length > 1 && palabras != "")//tomar palabras mayores que 1 caracter
                                {

                                    cnmentry = zfile.Entries.FirstOrDefault(item => palabras!.StartsWith(System.Text.RegularExpressions.Regex.Replace(item.Name, @"[\d]", string.Empty)));                                    
                                    if(cnmentry != null)
                                    {
                                        break;
                                    }
                                }
                            }
                         
                        }

                        if(cnmentry != null)
                        {                              
                            using(var r = new StreamReader(cnmentry.Open()))
                            {
                                result = JsonConvert.DeserializeObject<List<string>>(r.ReadToEnd());
                                // The trailing space lets a final word match; for the stored
                                // ["hola","buenas",…] and the input "hola amigo", this gives
                                // "buenas amigo " and [..^1] trims the space, while "hola, "
                                // becomes "buenas " with its comma dropped.
                                result[1] = (oldValue! + " ").Replace(result[0] + " ", result[1] + " ").Replace(result[0] + ", ", result[1] + " ")[..^1];
                            }
                           
                        }
                        
                    }
                }                
            }
            catch (Exception u)
            {
                // Errors are swallowed, and result is returned as it stood: still empty, unless
                // the failure came after the stored list had been deserialized.
                var t = u.Message;
            }
        }
        return result;
    }
    
}
