/*
 * Reads the clipboard text, cleans it and copies labelled values from it into named Entry and
 * Picker controls on serviciosDorbeno. Each variant first loads a label table through
 * CapaDeNegocio. It then swaps each space-separated word holding U+FFFD for the result of
 * SpellClase.instance.Correcciones1 and uppercases the text. DeCopiado runs on the main thread: it
 * reshapes lines with two adjustment tables, writes the result back to the clipboard, fills
 * controls line by line and sends repeated address values to a second set of fields. DeCopiado1
 * and DeCopiado2 instead pull values out with regular expressions per table row, and DeCopiado1
 * writes the first value found for each field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;


namespace DraveTra.Servicios
{

    /// <summary>
    /// Holds the two inputs the entry points read: client_id, and the serviciosDorbeno object whose
    /// named controls receive the values. Set serviciosDorbeno before calling DeCopiado or
    /// DeCopiado1, since both look controls up through its FindByName. None of the three methods
    /// returns a value.
    /// </summary>
    public class ServiceDataClipboardClase
    {
        /// <summary>
        /// Read only by DeCopiado, which compares it as text with "9" and "25". Any other value,
        /// null included, leaves the clipboard text without the extra EXPEDIENTE: prefix.
        /// </summary>
        public string client_id { get; set; }
        /// <summary>
        /// Supplies the controls (found by name), the four suggestion lists for origin and
        /// destination colonia and calle, and OcultarCampos. DeCopiado reads the suggestion lists
        /// while filling, so what they hold at that moment decides which colonia or calle text is
        /// written. A null value makes the control lookups throw.
        /// </summary>
        public ServociosDorbeno serviciosDorbeno { get; set; }




        /// <summary>
        /// Full clipboard import for the form. The method itself awaits nothing; it only hands the
        /// lambda to MainThread.BeginInvokeOnMainThread, so the caller gets no task and cannot tell
        /// when the fill ends or whether it threw. Inside the lambda the steps run in a fixed
        /// order: load tables, clean the text, merge and replace with the adjustment tables, put
        /// the cleaned text back on the clipboard, fill controls, then write fixed values and move
        /// focus.
        /// </summary>
        public async void DeCopiado()
        {

            // Every FindByName call and every write to Entry.Text or Picker.SelectedIndex happens
            // inside this lambda on the main thread. The three database queries and the waits for
            // suggestions below run on that thread too.
            MainThread.BeginInvokeOnMainThread(async () =>
            {

                // One CapaDeNegocio instance serves three queries: commandText is changed before
                // each ProcesarSolicitudes call, and each call returns its own DataTable.
                // dt_correciones maps a label prefix (string_reference) to a control name (field).
                CapaDeNegocio.CapaDeNegocio negocio = new CapaDeNegocio.CapaDeNegocio();
                negocio.commandText = "entry_get_clipboard_portal";
                System.Data.DataTable dt_correciones = negocio.ProcesarSolicitudes();

                // Rows pair text to find (string_reference) with the text to put in its place
                // (string_replace). They are applied in row order after the merges.
                negocio.commandText = "get_clipboard_adjust";
                System.Data.DataTable dt_adjusts = negocio.ProcesarSolicitudes();

                // Rows hold a start marker and an optional end marker (string_reference1). The
                // text between them is joined into one line.
                negocio.commandText = "get_clipboard_adjust1";
                System.Data.DataTable dt_adjusts1 = negocio.ProcesarSolicitudes();

                // A null clipboard result becomes an empty string. No label then matches, but the
                // fixed values at the end are still written.
                string clipboardData = await Clipboard.Default.GetTextAsync() ?? "";

                string estructurarTextoclipboar = clipboardData;
                // Tabs and carriage returns are removed rather than turned into spaces, so lines
                // split only on \n and words only on spaces. A tab between two words glues them
                // into one word.
                estructurarTextoclipboar = estructurarTextoclipboar.Replace("\t", "").Replace("\r", "");

                // The split is taken once, before the loop, so replacements made inside it do not
                // change which words are visited. Words are separated only by spaces, so one token
                // can span a newline, and the whole token, newline included, is what gets
                // replaced.
                foreach (var palabra in estructurarTextoclipboar.Split(' '))
                {
                    // U+FFFD is the Unicode replacement character left where a character could not
                    // be decoded. Only words containing it are sent for correction.
                    if (palabra.Contains('\uFFFD'))
                    {

                        // Any exception from the correction call is swallowed and the word stays
                        // as it was, so one failed lookup does not stop the import.
                        try
                        {

                            // The two-character sequences backslash-n and backslash-t are removed
                            // before lookup; real newline characters are not. Replace then swaps
                            // every occurrence of the original token in the text, not only this
                            // one.
                            string s = await DraveTra.WebPortales.SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                            estructurarTextoclipboar = estructurarTextoclipboar.Replace(palabra, s);

                        }
                        catch { }

                    }
                }


                // FormD splits accented letters into a base letter plus combining marks, \p{Mn}
                // deletes those marks, and FormC recomposes what is left. Example: CAMIÓN becomes
                // CAMION, and Ñ becomes N because its tilde is a combining mark too. Table text
                // that still carries accents cannot match text cleaned this way.
                estructurarTextoclipboar = Regex.Replace(estructurarTextoclipboar.Normalize(NormalizationForm.FormD), @"\p{Mn}", "");
                estructurarTextoclipboar = estructurarTextoclipboar.Normalize(NormalizationForm.FormC);

                // convertir a altas
                estructurarTextoclipboar = estructurarTextoclipboar.ToUpper();

                // For these two client_id values the label EXPEDIENTE: goes in front of the first
                // line. That line can then match a row of dt_correciones like any other labelled
                // line.
                if (client_id == "9" || client_id == "25")
                {
                    estructurarTextoclipboar = $"EXPEDIENTE: " + estructurarTextoclipboar;
                }

                // Lines are split after uppercasing, so the ID FACTURACION: test below sees
                // uppercase text.
                var lines = estructurarTextoclipboar.Split('\n').ToList();

                string estructurarTextoclipboar1 = "";
                // The line's own position, so a line repeated further down is labelled where it stands.
                int indiceLinea = -1;
                // Rebuilds the text line by line, trimming leading whitespace. The three lines
                // after a line that starts with ID FACTURACION: get the labels TITULAR:, MARCA:
                // and REPORTA:. Example: lines ID FACTURACION: 7, AAA, BBB, CCC, DDD become ID
                // FACTURACION: 7, TITULAR: AAA, MARCA: BBB, REPORTA: CCC, DDD. Every line, the
                // first included, is prefixed with \n, so the rebuilt text starts with an empty
                // line.
                foreach (string line in lines)
                {
                    indiceLinea++;

                    // The first line has no line above it to test, so it is only trimmed.
                    if (indiceLinea > 0)
                {


                        // The test reads the untrimmed original lines, so an ID FACTURACION: line
                        // with leading spaces is not recognised. The nearest such line wins: one
                        // directly above beats one two or three lines above.
                        if (lines[indiceLinea - 1].StartsWith("ID FACTURACION:"))
                        {
                            estructurarTextoclipboar1 += "\nTITULAR: " + Regex.Replace(line, @"^\s+", "");
                        }
                        else if (indiceLinea > 1 && lines[indiceLinea - 2].StartsWith("ID FACTURACION:"))
                        {
                            estructurarTextoclipboar1 += "\nMARCA: " + Regex.Replace(line, @"^\s+", "");
                        }
                        else if (indiceLinea > 2 && lines[indiceLinea - 3].StartsWith("ID FACTURACION:"))
                        {
                            estructurarTextoclipboar1 += "\nREPORTA: " + Regex.Replace(line, @"^\s+", "");
                        }
                       else
                        {
                            estructurarTextoclipboar1 += "\n" + Regex.Replace(line, @"^\s+", "");
                        }
                       
                     

                    } else
                    {

                    estructurarTextoclipboar1 += "\n" + Regex.Replace(line, @"^\s+", "");
                    }
                }
          
                // From here on the working text is the relabelled one, including its leading \n.
                estructurarTextoclipboar = estructurarTextoclipboar1;
                // Each dt_adjusts1 row joins a span of lines into one. Rows run in table order
                // against the text as already changed by earlier rows, so a later row sees earlier
                // merges.
                foreach (System.Data.DataRow item in dt_adjusts1.Rows)
                {
                    string result = item["string_reference"].ToString();
                    string result1 = item["string_reference1"].ToString();

                    if (!string.IsNullOrEmpty(result1))
                    {
                        // Both markers must be non-empty and must occur somewhere in the text.
                        if (result != "" && result1 != "" && estructurarTextoclipboar.Contains(result) && estructurarTextoclipboar.Contains(result1))
                        {



                            // f is the position of the first start marker and l of the first end
                            // marker. If the end marker first occurs before the start, it is
                            // searched again from f onward. When none follows, IndexOf gives -1, l
                            // becomes f - 1 and the row does nothing.
                            int f = estructurarTextoclipboar.IndexOf(result);
                            int l = estructurarTextoclipboar.IndexOf(result1);
                            if (l < f)
                            {

                                l = estructurarTextoclipboar.Substring(f).IndexOf(result1) + f;
                            }
                            // Worked case: start DIRECCION:, end COLONIA:, text
                            // \nDIRECCION:\nCALLE 5\nCOLONIA: X. g is DIRECCION:\nCALLE 5\n (end
                            // marker excluded) and c is DIRECCION: CALLE 5 with a trailing space,
                            // so the text becomes \nDIRECCION: CALLE 5 COLONIA: X. When l equals f
                            // nothing changes.
                            if (l > f)
                            {



                                string g = estructurarTextoclipboar.Substring(f, l - f);
                                string c = g.Replace("\n", " ");

                                // Inside the joined span, any text equal to the end marker with
                                // its newlines removed is replaced by a newline followed by the
                                // end marker.
                                c = c.Replace(result1.Replace("\n", ""), "\n" + result1);


                                // Replace acts on every copy of g in the text, not only the one
                                // starting at f.
                                estructurarTextoclipboar = estructurarTextoclipboar.Replace(g, c);



                            }

                        }
                    }
                    else
                    {
                        // Without an end marker the span runs from the first start marker to the
                        // end of the text, so every line after it is joined with spaces. Example:
                        // \nNOTAS:\nA\nB becomes \nNOTAS: A B.
                        if (result != "" && estructurarTextoclipboar.Contains(result))
                        {

                            int f = estructurarTextoclipboar.IndexOf(result);
                            int l = estructurarTextoclipboar.Length;
                            if (l < f)
                            {

                                l = estructurarTextoclipboar.Substring(f).IndexOf(result1) + f;
                            }
                            if (l > f)
                            {

                                string g = estructurarTextoclipboar.Substring(f, l - f);
                                string c = g.Replace("\n", " ");

                                estructurarTextoclipboar = estructurarTextoclipboar.Replace(g, c);

                            }


                        }


                    }


                }


                // Plain replacements in table order. They run after the merges, so they see joined
                // lines, and one replacement can create or remove text that later rows look for.
                // An empty string_reference makes String.Replace throw.
                foreach (System.Data.DataRow item in dt_adjusts.Rows)
                {

                    estructurarTextoclipboar = estructurarTextoclipboar.Replace(item["string_reference"].ToString(), item["string_replace"].ToString());

                }


                // The reshaped text replaces what was copied, so pasting afterwards gives the
                // processed version.
                await Clipboard.Default.SetTextAsync(estructurarTextoclipboar);

                // The text is split again because the merges and replacements moved line breaks.
                // The first entry is the empty line left by the leading \n; it has no colon and is
                // skipped.
                lines = estructurarTextoclipboar.Split('\n').ToList();


                // Only lines with a colon carry a label. The label is everything up to and
                // including the first colon.
                foreach (string i in lines.Where(item => item.Contains(":")))

                {

                    // Turns the label into a DataTable.Select LIKE pattern: [, ], * and % are
                    // wrapped in brackets so they match literally, and a single quote is doubled
                    // to stay inside the quoted string. Example: CP*: becomes CP[*]:, and the
                    // filter picks rows whose string_reference starts with CP*:. A label line with
                    // no matching row is ignored.
                    string etiqueta = Regex.Replace(i.Substring(0, i.IndexOf(":") + 1), @"[\[\]\*%]", "[$0]").Replace("'", "''");
                    System.Data.DataRow[] rows = dt_correciones.Select("string_reference like '" + etiqueta + "%'");

                    // valorordenado removes every copy of the label from the line, not just the
                    // leading one, and keeps the space that followed it: NOMBRE: X gives " X".
                    // Each matching row is handled in turn, so one line can fill several controls.
                    if (rows.Length > 0)
                    {
                        // si es que le esta mandando con el tag

                        // entonces remplazamos y obtenemos el valor ordenado

                        string valorordenado = i.Replace(i.Substring(0, i.IndexOf(":") + 1), "");

                        foreach (System.Data.DataRow item in rows)
                        {

                            // The control name comes from the row's field column. A name with no
                            // control gives null here.
                            object View_aux = (View)serviciosDorbeno.FindByName(item["field"].ToString());

                            // Origin and destination share labels. If the origin municipio picker
                            // already has a selection above index 0, the value goes to the
                            // destination picker. Colonia and calle switch the same way when the
                            // origin Entry already has text. The new name is written into the
                            // DataRow, so for the rest of this run later lines matching that row
                            // go straight to the destination control.
                            if (item["field"].ToString() == "Pentry_municipio_dx")
                            {
                                if (((Picker)View_aux).SelectedIndex > 0)
                                {
                                    item["field"] = "Pentry_d_municipio_dx";
                                    View_aux = (View)serviciosDorbeno.FindByName(item["field"].ToString());
                                }

                            }

                            // Same switch for colonia: the first value fills the origin Entry and
                            // later ones fill the destination.
                            if (item["field"].ToString() == "Pentry_colonia_dx")
                            {
                                if (!string.IsNullOrEmpty(((Entry)View_aux).Text))
                                {
                                    item["field"] = "Pentry_d_colonia_dx";
                                    View_aux = (View)serviciosDorbeno.FindByName(item["field"].ToString());
                                }
                            }

                            if (item["field"].ToString() == "Pentry_calle_dx")
                            {
                                if (!string.IsNullOrEmpty(((Entry)View_aux).Text))
                                {
                                    item["field"] = "Pentry_d_calle_dx";
                                    View_aux = (View)serviciosDorbeno.FindByName(item["field"].ToString());
                                }
                            }




                            // Controls are told apart by exact runtime type name. A subclass of
                            // Entry or Picker with its own type name matches neither branch and is
                            // left untouched.
                            if (View_aux != null)
                            {

                                if (View_aux.GetType().Name == "Entry")
                                {
                                    // The address fields and Pentry_vehiculo share this case.
                                    // Pentry_vehiculo reaches the final else and, like the default
                                    // case, receives valorordenado unchanged.
                                    switch (item["field"].ToString())
                                    {
                                        case "Pentry_colonia_dx":
                                        case "Pentry_d_colonia_dx":
                                        case "Pentry_calle_dx":
                                        case "Pentry_d_calle_dx":
                                        case "Pentry_vehiculo":


                                            if (item["field"].ToString() == "Pentry_colonia_dx")
                                            {

                                                // If the line itself carries COLONIA:, the value is
                                                // written as is. Otherwise the row was matched
                                                // through another label, and the line is compared
                                                // with the origin colonia suggestions.
                                                if (i.Contains("COLONIA:"))
                                                {

                                                    ((Entry)View_aux).Text = valorordenado;

                                                }
                                                else
                                                {

                                                    // Waits up to 2 seconds for the suggestion list to
                                                    // be non-null and non-empty. The loop only checks
                                                    // DateTime.Now and never awaits, so the main thread
                                                    // stays busy for that time.
                                                    var limite = DateTime.Now.Add(TimeSpan.FromSeconds(2));
                                                    while (serviciosDorbeno.sugerenciasColoniaOrigen == null || serviciosDorbeno.sugerenciasColoniaOrigen.Count == 0)
                                                    {
                                                        if (DateTime.Now >= limite)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    // Writes the first suggestion whose colony_dx
                                                    // appears anywhere in the whole line i and is longer
                                                    // than 4 characters. A non-null list with no such
                                                    // entry leaves the Entry unchanged; a null list
                                                    // writes the whole line, label included.
                                                    if (serviciosDorbeno.sugerenciasColoniaOrigen != null)
                                                    {
                                                        foreach (var item1 in serviciosDorbeno.sugerenciasColoniaOrigen)
                                                        {
                                                            if (i.Contains(item1.colony_dx) && item1.colony_dx.Length > 4)
                                                            {
                                                                ((Entry)View_aux).Text = item1.colony_dx;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ((Entry)View_aux).Text = i;
                                                    }

                                                }



                                            }

                                            else if (item["field"].ToString() == "Pentry_calle_dx")
                                            {

                                                // Same rules as origin colonia, using the origin
                                                // calle suggestions and their street_dx text.
                                                if (i.Contains("CALLE:"))
                                                {
                                                    ((Entry)View_aux).Text = valorordenado;

                                                }
                                                else
                                                {

                                                    // Same 2-second busy wait, here on the origin calle
                                                    // list.
                                                    var limite = DateTime.Now.Add(TimeSpan.FromSeconds(2));
                                                    while (serviciosDorbeno.sugerenciasCalleOrigen == null || serviciosDorbeno.sugerenciasCalleOrigen.Count == 0)
                                                    {
                                                        if (DateTime.Now >= limite)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    if (serviciosDorbeno.sugerenciasCalleOrigen != null)
                                                    {
                                                        foreach (var item1 in serviciosDorbeno.sugerenciasCalleOrigen)
                                                        {

                                                            if (i.Contains(item1.street_dx) && item1.street_dx.Length > 4)
                                                            {
                                                                ((Entry)View_aux).Text = item1.street_dx;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ((Entry)View_aux).Text = i;
                                                    }

                                                }

                                            }

                                            else if (item["field"].ToString() == "Pentry_d_colonia_dx")
                                            {

                                                // Destination colonia follows the origin rules,
                                                // using the destination colonia suggestions.
                                                if (i.Contains("COLONIA:"))
                                                {
                                                    ((Entry)View_aux).Text = valorordenado;

                                                }
                                                else
                                                {
                                                    var limite = DateTime.Now.Add(TimeSpan.FromSeconds(2));
                                                    // The 2-second busy wait repeats for the destination
                                                    // colonia list.
                                                    while (serviciosDorbeno.sugerenciasColoniaDestino == null || serviciosDorbeno.sugerenciasColoniaDestino.Count == 0)
                                                    {
                                                        if (DateTime.Now >= limite)
                                                        {
                                                            break;
                                                        }
                                                    }


                                                    if (serviciosDorbeno.sugerenciasColoniaDestino != null)
                                                    {

                                                        foreach (var item1 in serviciosDorbeno.sugerenciasColoniaDestino)
                                                        {

                                                            if (i.Contains(item1.colony_dx) && item1.colony_dx.Length > 4)
                                                            {
                                                                ((Entry)View_aux).Text = item1.colony_dx;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ((Entry)View_aux).Text = i;
                                                    }


                                                }

                                            }

                                            else if (item["field"].ToString() == "Pentry_d_calle_dx")
                                            {

                                                // Destination calle follows the same rules, using
                                                // the destination calle suggestions and street_dx.
                                                if (i.Contains("CALLE:"))
                                                {
                                                    ((Entry)View_aux).Text = valorordenado;

                                                }
                                                else
                                                {
                                                    var limite = DateTime.Now.Add(TimeSpan.FromSeconds(2));
                                                    while (serviciosDorbeno.sugerenciasCalleDestino == null || serviciosDorbeno.sugerenciasCalleDestino.Count == 0)
                                                    {
                                                        if (DateTime.Now >= limite)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    if (serviciosDorbeno.sugerenciasCalleDestino != null)
                                                    {
                                                        foreach (var item1 in serviciosDorbeno.sugerenciasCalleDestino)
                                                        {

                                                            if (i.Contains(item1.street_dx) && item1.street_dx.Length > 4)
                                                            {
                                                                ((Entry)View_aux).Text = item1.street_dx;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ((Entry)View_aux).Text = i;
                                                    }

                                                }



                                            }


                                            else
                                            {
                                                ((Entry)View_aux).Text = valorordenado;
                                            }

                                            break;

                                        // Any other Entry gets valorordenado as is, leading space
                                        // included. A later line for the same field overwrites it.
                                        default:
                                            ((Entry)View_aux).Text = valorordenado;
                                            break;

                                    }
                                }
                                else if (View_aux.GetType().Name == "Picker")
                                {

                                    // For these three pickers a value is chosen only while nothing
                                    // above index 0 is selected; the destination branch below
                                    // covers the already-selected case.
                                    switch (item["field"].ToString())
                                    {
                                        case "Pentry_municipio_dx":
                                        case "Pentry_d_municipio_dx":
                                        case "Pentry_brand_id":





                                            // Matching is by containment: the first item, in Items
                                            // order, whose text occurs in the value wins, and
                                            // s.IndexOf gives that item's first index. An item
                                            // with empty text is contained in every value.
                                            if (((Picker)View_aux).SelectedIndex <= 0 && ((Picker)View_aux).Items.Count > 0)
                                            {
                                                var s = ((Picker)View_aux).Items;


                                                // si se detecta una coma por el texto que nos inidca municipio
                                                if (valorordenado.Contains(","))
                                                {
                                                    // A value with commas is handled only for the two
                                                    // municipio pickers. Pentry_brand_id with a comma in
                                                    // its value selects nothing.
                                                    if (item["field"].ToString() == "Pentry_municipio_dx" || item["field"].ToString() == "Pentry_d_municipio_dx")
                                                    {

                                                    
                                                    // si la cantidad de cadena partida por corte de texto por comas es mayor a 3
                                                    if (valorordenado.Split(',').Length > 3)
                                                    {
                                                        // With four or more comma parts, the third part
                                                        // (index 2) is tried first, then the fourth (index
                                                        // 3) if the selection is still at or below index 0.
                                                        // Example: " CALLE 1, COL X, MUNI Y, EDO Z" tests "
                                                        // MUNI Y" and then " EDO Z".
                                                        foreach (var item1 in s)
                                                        {

                                                            // priorizamos el texto partido 3 que nos indica el municipio
                                                            if (valorordenado.Split(',').Length > 2 && valorordenado.Split(',')[2].Contains(item1))
                                                            {

                                                                ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);

                                                                break;

                                                            }


                                                        }

                                                        // si el selecteedindex aun no se ha seleccionado
                                                        if (((Picker)View_aux).SelectedIndex <= 0 && valorordenado.Split(',').Length > 3)
                                                        {

                                                            foreach (var item1 in s)
                                                            {
                                                                // si el texto de la coma en posicion 3 contiene municipio lo seleccionamos
                                                                if (valorordenado.Split(',')[3].Contains(item1))
                                                                {
                                                                    ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);

                                                                    break;

                                                                }

                                                            }

                                                        }

                                                    } else
                                                    {
                                                        // With two or three comma parts, the whole value is
                                                        // searched and the first contained item is selected.
                                                        foreach (var item1 in s)
                                                        {
                                                            if (valorordenado.Contains(item1))
                                                            {
                                                                ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    }

                                                }
                                                else
                                                {

                                                    // Without commas, all three pickers take the first
                                                    // item found anywhere in the value.
                                                    foreach (var item1 in s)
                                                    {
                                                        if (valorordenado.Contains(item1))
                                                        {
                                                            ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);
                                                            break;
                                                        }

                                                    }

                                                }

                                            }

                                            // destino
                                            else
                                                if (((Picker)View_aux).Items.Count > 0)
                                            {
                                                // Reached when the picker already has a selection
                                                // above index 0. Only Pentry_d_municipio_dx changes
                                                // here, so a third municipio line overwrites the
                                                // destination, while Pentry_brand_id keeps its first
                                                // selection.
                                                var s = ((Picker)View_aux).Items;


                                                if (valorordenado.Contains(","))
                                                {

                                                    {
                                                        if (item["field"].ToString() == "Pentry_d_municipio_dx")
                                                        {


                                                            foreach (var item1 in s)
                                                            {


                                                                // priorizamos el texto partido 3 que nos indica el municipio
                                                                if (valorordenado.Split(',').Length > 2 && valorordenado.Split(',')[2].Contains(item1))
                                                                {

                                                                    ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);

                                                                    break;

                                                                }


                                                            }

                                                            // The fourth part is tried only if the third-part
                                                            // search left the selection at or below index 0.
                                                            if (((Picker)View_aux).SelectedIndex <= 0 && valorordenado.Split(',').Length > 3)
                                                            {

                                                                foreach (var item1 in s)
                                                                {
                                                                    if (valorordenado.Split(',')[3].Contains(item1) && valorordenado.Split(',').Length > 3)
                                                                    {
                                                                        ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);

                                                                        break;

                                                                    }

                                                                }

                                                            }

                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // Without commas the destination municipio is chosen
                                                    // again from the whole value. The other two fields
                                                    // keep their selection.
                                                    if (item["field"].ToString() == "Pentry_d_municipio_dx")
                                                    {

                                                        foreach (var item1 in s)
                                                        {
                                                            if (valorordenado.Contains(item1))
                                                            {
                                                                ((Picker)View_aux).SelectedIndex = s.IndexOf(item1);

                                                                break;

                                                            }

                                                        }

                                                    }
                                                }
                                            }
                                            break;

                                        // Any other picker takes the first item contained in the
                                        // value, replacing any existing selection. If no item
                                        // matches, the selection stays as it was.
                                        default:
                                            var items = ((Picker)View_aux).Items;
                                            foreach (var item1 in items)
                                            {
                                                if (valorordenado.Contains(item1))
                                                {
                                                    ((Picker)View_aux).SelectedIndex = items.IndexOf(item1);
                                                    break;
                                                }

                                            }
                                            break;
                                    }

                                }
                            }

                        }

                    }



                }
                // After all lines are handled, the selected modelo and color texts are cut out of
                // the vehiculo text. Example: SEDAN 2015 ROJO with 2015 and ROJO selected becomes
                // "SEDAN  ", with the spaces kept. Index 0 counts as no selection and removes
                // nothing.
                var vehiculo = (Entry)serviciosDorbeno.FindByName("Pentry_vehiculo");
                var modelo = (Picker)serviciosDorbeno.FindByName("Pentry_modelo");
                var color = (Picker)serviciosDorbeno.FindByName("Pentry_color");
                if (!string.IsNullOrEmpty(vehiculo.Text))
                {

                    if (modelo.SelectedIndex > 0)
                    {
                        vehiculo.Text = vehiculo.Text.Replace(modelo.Items[modelo.SelectedIndex], "");
                    }

                    if (color.SelectedIndex > 0)
                    {
                        vehiculo.Text = vehiculo.Text.Replace(color.Items[color.SelectedIndex], "");
                    }

                }





                ((Entry)serviciosDorbeno.FindByName("Pentry_autoriza")).Text = "PORTAL";
                ((Entry)serviciosDorbeno.FindByName("Pentry_falla")).Text = "MECANICA";
                ((Picker)serviciosDorbeno.FindByName("Pentry_tiempo_arribo_id")).SelectedIndex = 2;
                // ejecutar desvanecimiento de las sugerencias
                serviciosDorbeno.OcultarCampos();


                // After the fixed values are written, awaiting hands the main thread back for 2
                // seconds, then for 0.5 seconds more. Focus moves to vehiculo and then to falla,
                // which ends up focused.
                await Task.Delay(2000);
                ((Entry)serviciosDorbeno.FindByName("Pentry_vehiculo")).Focus();
                await Task.Delay(500);
                ((Entry)serviciosDorbeno.FindByName("Pentry_falla")).Focus();

            });




        }

        /// <summary>
        /// Regex-based import. For each row of the label table it takes the text after
        /// string_reference, optionally cut before string_next, and writes the first value found
        /// for each field into the control of that name. Unlike DeCopiado it is not sent to the
        /// main thread, uses no adjustment tables, leaves the clipboard as it is and writes no
        /// fixed values. Being async void, it gives the caller no task to await.
        /// </summary>
        public async void DeCopiado1()
        {
            // Only the label table is loaded; its rows carry string_reference, string_next and
            // field.
            CapaDeNegocio.CapaDeNegocio negocio = new CapaDeNegocio.CapaDeNegocio();
            negocio.commandText = "entry_get_clipboard_portal";
            System.Data.DataTable dt_correciones = negocio.ProcesarSolicitudes();
            string clipboardData = await Clipboard.Default.GetTextAsync() ?? "";

            // Here tabs become spaces, unlike DeCopiado, which removes them, and carriage returns
            // are dropped, so words stay apart and lines end only at \n.
            clipboardData = clipboardData.ToUpper().Replace("\r", "").Replace("\t", " ");
            if (clipboardData.Contains('\uFFFD'))
            {
                // ToList runs at once on the split, so Count and the loop both read that fixed
                // word list even though clipboardData is rewritten inside the loop.
                var palabras_n = clipboardData.Split(' ').ToList().Where(item => item.Contains('\uFFFD'));
                if (palabras_n.Count() > 0)
                {
                    foreach (var palabra in palabras_n)
                    {
                        try
                        {

                            // Failures are swallowed and the word is kept. On success every
                            // occurrence of the word in the text is replaced.
                            string s = await DraveTra.WebPortales.SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                            clipboardData = clipboardData.Replace(palabra, s);

                        }
                        catch { }

                    }

                }
            }

            // Same accent stripping as DeCopiado: decompose to FormD, drop \p{Mn} marks, recompose
            // to FormC.
            clipboardData = Regex.Replace(clipboardData.Normalize(NormalizationForm.FormD), @"\p{Mn}", "");
            clipboardData = clipboardData.Normalize(NormalizationForm.FormC);


            // convertir a altas
            clipboardData = clipboardData.ToUpper();

            // When ESPECIFICACIONES GENERALES is followed by a newline, DETALLE DEL REPORTE: is
            // glued to the very start with no space or newline. A row with that reference then
            // captures the first line as its value.
            if (clipboardData.Contains("ESPECIFICACIONES GENERALES\n"))
            {

                clipboardData = "DETALLE DEL REPORTE:" + clipboardData;
            }

            // Each entry is a [value, field name] pair, added in table row order.
            List<List<string>> data = new List<List<string>>();

            foreach (System.Data.DataRow item in dt_correciones.Rows)
            {


                // string_reference is used as a regex pattern without escaping, so metacharacters
                // in the table act as regex. \s* may skip newlines, and (\w.+) then captures from
                // the first word character to the end of that line. Example: MARCA:\n SEDAN GRIS
                // with reference MARCA: captures SEDAN GRIS. Only the first occurrence is matched,
                // and every match variable here uses the identical pattern on the same text.
                Match match = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match1 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match2 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match3 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match4 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match5 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match6 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match7 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match8 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match9 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match10 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match11 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match12 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match13 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match14 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match15 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match16 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match17 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match18 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match19 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match20 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match21 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match22 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match23 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match24 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match25 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match26 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");

                // With string_next set, the captured line is matched again as (\w.+)\s+ followed
                // by string_next; the greedy group keeps everything before the last occurrence.
                // Example: SEDAN GRIS COLOR: ROJO with string_next COLOR: gives SEDAN GRIS. If
                // string_next is not on that same line, the match fails, its group is empty and
                // the row adds nothing.
                if (item["string_next"].ToString() != "")
                {

                    if (!string.IsNullOrEmpty(match.Groups[1].Value))
                    {
                        match = System.Text.RegularExpressions.Regex.Match(match.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match1.Groups[1].Value))
                    {
                        match1 = System.Text.RegularExpressions.Regex.Match(match1.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match2.Groups[1].Value))
                    {
                        match2 = System.Text.RegularExpressions.Regex.Match(match2.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match3.Groups[1].Value))
                    {
                        match3 = System.Text.RegularExpressions.Regex.Match(match3.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match4.Groups[1].Value))
                    {
                        match4 = System.Text.RegularExpressions.Regex.Match(match4.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match5.Groups[1].Value))
                    {
                        match5 = System.Text.RegularExpressions.Regex.Match(match5.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match6.Groups[1].Value))
                    {
                        match6 = System.Text.RegularExpressions.Regex.Match(match6.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match7.Groups[1].Value))
                    {
                        match7 = System.Text.RegularExpressions.Regex.Match(match7.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match8.Groups[1].Value))
                    {
                        match8 = System.Text.RegularExpressions.Regex.Match(match8.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match9.Groups[1].Value))
                    {
                        match9 = System.Text.RegularExpressions.Regex.Match(match9.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match10.Groups[1].Value))
                    {
                        match10 = System.Text.RegularExpressions.Regex.Match(match10.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match11.Groups[1].Value))
                    {
                        match11 = System.Text.RegularExpressions.Regex.Match(match11.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match12.Groups[1].Value))
                    {
                        match12 = System.Text.RegularExpressions.Regex.Match(match12.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match13.Groups[1].Value))
                    {
                        match13 = System.Text.RegularExpressions.Regex.Match(match13.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match14.Groups[1].Value))
                    {
                        match14 = System.Text.RegularExpressions.Regex.Match(match14.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match15.Groups[1].Value))
                    {
                        match15 = System.Text.RegularExpressions.Regex.Match(match15.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match16.Groups[1].Value))
                    {
                        match16 = System.Text.RegularExpressions.Regex.Match(match16.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match17.Groups[1].Value))
                    {
                        match17 = System.Text.RegularExpressions.Regex.Match(match17.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match18.Groups[1].Value))
                    {
                        match18 = System.Text.RegularExpressions.Regex.Match(match18.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match19.Groups[1].Value))
                    {
                        match19 = System.Text.RegularExpressions.Regex.Match(match19.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match20.Groups[1].Value))
                    {
                        match20 = System.Text.RegularExpressions.Regex.Match(match20.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match21.Groups[1].Value))
                    {
                        match21 = System.Text.RegularExpressions.Regex.Match(match21.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match22.Groups[1].Value))
                    {
                        match22 = System.Text.RegularExpressions.Regex.Match(match22.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match23.Groups[1].Value))
                    {
                        match23 = System.Text.RegularExpressions.Regex.Match(match23.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match24.Groups[1].Value))
                    {
                        match24 = System.Text.RegularExpressions.Regex.Match(match24.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match25.Groups[1].Value))
                    {
                        match25 = System.Text.RegularExpressions.Regex.Match(match25.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match26.Groups[1].Value))
                    {
                        match26 = System.Text.RegularExpressions.Regex.Match(match26.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }



                }


                // Each non-empty group adds a [value, field] pair with newlines turned into
                // spaces. Identical matches add identical pairs, which the grouping below reduces
                // to one per field.
                if (!string.IsNullOrEmpty(match.Groups[1].Value))
                {


                    data.Add(new List<string> { match.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }


                if (!string.IsNullOrEmpty(match1.Groups[1].Value))
                {


                    data.Add(new List<string> { match1.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }


                if (!string.IsNullOrEmpty(match2.Groups[1].Value))
                {


                    data.Add(new List<string> { match2.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match3.Groups[1].Value))
                {


                    data.Add(new List<string> { match3.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match4.Groups[1].Value))
                {


                    data.Add(new List<string> { match4.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match5.Groups[1].Value))
                {


                    data.Add(new List<string> { match5.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match6.Groups[1].Value))
                {


                    data.Add(new List<string> { match6.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match7.Groups[1].Value))
                {


                    data.Add(new List<string> { match7.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match8.Groups[1].Value))
                {


                    data.Add(new List<string> { match8.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match9.Groups[1].Value))
                {


                    data.Add(new List<string> { match9.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match10.Groups[1].Value))
                {


                    data.Add(new List<string> { match10.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match11.Groups[1].Value))
                {


                    data.Add(new List<string> { match11.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match12.Groups[1].Value))
                {


                    data.Add(new List<string> { match12.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match13.Groups[1].Value))
                {


                    data.Add(new List<string> { match13.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match14.Groups[1].Value))
                {


                    data.Add(new List<string> { match14.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match15.Groups[1].Value))
                {


                    data.Add(new List<string> { match15.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match16.Groups[1].Value))
                {


                    data.Add(new List<string> { match16.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match17.Groups[1].Value))
                {


                    data.Add(new List<string> { match17.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match18.Groups[1].Value))
                {


                    data.Add(new List<string> { match18.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match19.Groups[1].Value))
                {


                    data.Add(new List<string> { match19.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match20.Groups[1].Value))
                {


                    data.Add(new List<string> { match20.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match21.Groups[1].Value))
                {


                    data.Add(new List<string> { match21.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match22.Groups[1].Value))
                {


                    data.Add(new List<string> { match22.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match23.Groups[1].Value))
                {


                    data.Add(new List<string> { match23.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match24.Groups[1].Value))
                {


                    data.Add(new List<string> { match24.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match25.Groups[1].Value))
                {


                    data.Add(new List<string> { match25.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match26.Groups[1].Value))
                {


                    data.Add(new List<string> { match26.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }



            }

            // GroupBy keeps first-seen order inside each group. Each field therefore takes the
            // value from the earliest table row that matched it.
            var data_fields = data.GroupBy(item => item[1]);

            var data_fields_2 = new List<List<string>>();

            foreach (var item in data_fields)
            {
                // item.ToList()[0] is the first pair for the field; later values for the same
                // field are dropped.
                data_fields_2.Add(item.ToList()[0]);
            }

            foreach (var item in data_fields_2)
            {
                // A field name with no control gives null and is skipped.
                var View_aux = (View)serviciosDorbeno.FindByName(item[1]);

                if (View_aux != null)
                {
                    // The switch uses the exact type name, so subclasses with other names are left
                    // alone.
                    switch (View_aux.GetType().Name)
                    {
                        case "Entry":
                            ((Entry)View_aux).Text = item[0];
                            break;

                        // Selects the first item, in Items order, whose text occurs in the value.
                        // When none does, FirstOrDefault gives null, IndexOf gives -1 and the
                        // picker ends with no selection.
                        case "Picker":
                            ((Picker)View_aux).SelectedIndex = ((Picker)View_aux).Items.IndexOf(((Picker)View_aux).Items.FirstOrDefault(opcion => item[0].Contains(opcion)));

                            break;
                    }

                }


            }


        }

        /// <summary>
        /// Runs the same table load, clipboard read, uppercasing and U+FFFD correction as
        /// DeCopiado1, without accent stripping or the DETALLE DEL REPORTE: prefix. It then
        /// collects [value, field] pairs per row with the same regex rules.
        /// </summary>
        public async void DeCopiado2()
        {


            CapaDeNegocio.CapaDeNegocio negocio = new CapaDeNegocio.CapaDeNegocio();
            negocio.commandText = "entry_get_clipboard_portal";
            System.Data.DataTable dt_correciones = negocio.ProcesarSolicitudes();
            string clipboardData = await Clipboard.Default.GetTextAsync() ?? "";
            // Tabs become spaces and carriage returns are dropped. Accented letters stay, so table
            // labels only match text carrying the same accents.
            clipboardData = clipboardData.ToUpper().Replace("\r", "").Replace("\t", " ");
            if (clipboardData.Contains('\uFFFD'))
            {
                // ToList takes a fixed snapshot of the words, so rewriting clipboardData inside
                // the loop does not change which words are corrected.
                var palabras_n = clipboardData.Split(' ').ToList().Where(item => item.Contains('\uFFFD'));
                if (palabras_n.Count() > 0)
                {
                    foreach (var palabra in palabras_n)
                    {
                        try
                        {

                            // A failed correction is swallowed and the word is kept; a successful
                            // one replaces every occurrence in the text.
                            string s = await DraveTra.WebPortales.SpellClase.instance.Correcciones1(palabra.Replace("\\n", "").Replace("\\t", ""));
                            clipboardData = clipboardData.Replace(palabra, s);

                        }
                        catch { }

                    }

                }
            }

            List<List<string>> data = new List<List<string>>();

            foreach (System.Data.DataRow item in dt_correciones.Rows)
            {


                // Same extraction as DeCopiado1: the unescaped reference as a regex, optional
                // whitespace, then the rest of one line from its first word character.
                Match match = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match1 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match2 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match3 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match4 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match5 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match6 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match7 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match8 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match9 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match10 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match11 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match12 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match13 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match14 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match15 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match16 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match17 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match18 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match19 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match20 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match21 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match22 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match23 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");
                Match match24 = System.Text.RegularExpressions.Regex.Match(clipboardData, item["string_reference"].ToString() + @"\s*(\w.+)");

                // string_next cuts the value before its last occurrence on that line. If
                // string_next is not on the line, the group is empty and nothing is added.
                if (item["string_next"].ToString() != "")
                {

                    if (!string.IsNullOrEmpty(match.Groups[1].Value))
                    {
                        match = System.Text.RegularExpressions.Regex.Match(match.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match1.Groups[1].Value))
                    {
                        match1 = System.Text.RegularExpressions.Regex.Match(match1.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match2.Groups[1].Value))
                    {
                        match2 = System.Text.RegularExpressions.Regex.Match(match2.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match3.Groups[1].Value))
                    {
                        match3 = System.Text.RegularExpressions.Regex.Match(match3.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match4.Groups[1].Value))
                    {
                        match4 = System.Text.RegularExpressions.Regex.Match(match4.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match5.Groups[1].Value))
                    {
                        match5 = System.Text.RegularExpressions.Regex.Match(match5.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match6.Groups[1].Value))
                    {
                        match6 = System.Text.RegularExpressions.Regex.Match(match6.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match7.Groups[1].Value))
                    {
                        match7 = System.Text.RegularExpressions.Regex.Match(match7.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match8.Groups[1].Value))
                    {
                        match8 = System.Text.RegularExpressions.Regex.Match(match8.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match9.Groups[1].Value))
                    {
                        match9 = System.Text.RegularExpressions.Regex.Match(match9.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match10.Groups[1].Value))
                    {
                        match10 = System.Text.RegularExpressions.Regex.Match(match10.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match11.Groups[1].Value))
                    {
                        match11 = System.Text.RegularExpressions.Regex.Match(match11.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match12.Groups[1].Value))
                    {
                        match12 = System.Text.RegularExpressions.Regex.Match(match12.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match13.Groups[1].Value))
                    {
                        match13 = System.Text.RegularExpressions.Regex.Match(match13.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match14.Groups[1].Value))
                    {
                        match14 = System.Text.RegularExpressions.Regex.Match(match14.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match15.Groups[1].Value))
                    {
                        match15 = System.Text.RegularExpressions.Regex.Match(match15.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match16.Groups[1].Value))
                    {
                        match16 = System.Text.RegularExpressions.Regex.Match(match16.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match17.Groups[1].Value))
                    {
                        match17 = System.Text.RegularExpressions.Regex.Match(match17.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match18.Groups[1].Value))
                    {
                        match18 = System.Text.RegularExpressions.Regex.Match(match18.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match19.Groups[1].Value))
                    {
                        match19 = System.Text.RegularExpressions.Regex.Match(match19.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match20.Groups[1].Value))
                    {
                        match20 = System.Text.RegularExpressions.Regex.Match(match20.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match21.Groups[1].Value))
                    {
                        match21 = System.Text.RegularExpressions.Regex.Match(match21.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }

                    if (!string.IsNullOrEmpty(match22.Groups[1].Value))
                    {
                        match22 = System.Text.RegularExpressions.Regex.Match(match22.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match23.Groups[1].Value))
                    {
                        match23 = System.Text.RegularExpressions.Regex.Match(match23.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }
                    if (!string.IsNullOrEmpty(match24.Groups[1].Value))
                    {
                        match24 = System.Text.RegularExpressions.Regex.Match(match24.Groups[1].Value, @"(\w.+)\s+" + item["string_next"].ToString());
                    }



                }


                // Each non-empty group adds a [value, field] pair with newlines turned into
                // spaces, in table row order.
                if (!string.IsNullOrEmpty(match.Groups[1].Value))
                {


                    data.Add(new List<string> { match.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }


                if (!string.IsNullOrEmpty(match1.Groups[1].Value))
                {


                    data.Add(new List<string> { match1.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }


                if (!string.IsNullOrEmpty(match2.Groups[1].Value))
                {


                    data.Add(new List<string> { match2.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match3.Groups[1].Value))
                {


                    data.Add(new List<string> { match3.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match4.Groups[1].Value))
                {


                    data.Add(new List<string> { match4.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match5.Groups[1].Value))
                {


                    data.Add(new List<string> { match5.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match6.Groups[1].Value))
                {


                    data.Add(new List<string> { match6.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match7.Groups[1].Value))
                {


                    data.Add(new List<string> { match7.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match8.Groups[1].Value))
                {


                    data.Add(new List<string> { match8.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match9.Groups[1].Value))
                {


                    data.Add(new List<string> { match9.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match10.Groups[1].Value))
                {


                    data.Add(new List<string> { match10.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match11.Groups[1].Value))
                {


                    data.Add(new List<string> { match11.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match12.Groups[1].Value))
                {


                    data.Add(new List<string> { match12.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match13.Groups[1].Value))
                {


                    data.Add(new List<string> { match13.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match14.Groups[1].Value))
                {


                    data.Add(new List<string> { match14.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match15.Groups[1].Value))
                {


                    data.Add(new List<string> { match15.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match16.Groups[1].Value))
                {


                    data.Add(new List<string> { match16.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match17.Groups[1].Value))
                {


                    data.Add(new List<string> { match17.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

                if (!string.IsNullOrEmpty(match18.Groups[1].Value))
                {


                    data.Add(new List<string> { match18.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match19.Groups[1].Value))
                {


                    data.Add(new List<string> { match19.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match20.Groups[1].Value))
                {


                    data.Add(new List<string> { match20.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match21.Groups[1].Value))
                {


                    data.Add(new List<string> { match21.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match22.Groups[1].Value))
                {


                    data.Add(new List<string> { match22.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match23.Groups[1].Value))
                {


                    data.Add(new List<string> { match23.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }
                if (!string.IsNullOrEmpty(match24.Groups[1].Value))
                {


                    data.Add(new List<string> { match24.Groups[1].Value.Replace("\n", " "), item["field"].ToString() });
                }

            }
        }
    }
}
