/*
 * Fills one of the page's entries, chosen by control name, from a free-text string by matching its
 * words against that field's cached suggestion list. Each word is used as an unanchored,
 * case-sensitive regular expression in which a degree sign stands for ".*", and every hit is
 * collected. When several suggestions hit, the code prefers one that appears whole in the input
 * and does not repeat the selected brand, city or colony text. A resolved destination colony runs
 * Pentry_d_colonia_dx_Completed, which refills sugerenciasCalleDestino through the "getstreets"
 * request, so resolving the colony before the street gives the street case suggestions to match.
 * If the target entry is still empty at the end, text cut from the input itself is written into
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using CalendarView.MAUI;
using HtmlAgilityPack;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Newtonsoft.Json.Linq;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    /// <summary>
    /// nameControl must be the name of an Entry on this page, because the closing fallback looks it
    /// up with FindByName and casts it to Entry. valor is split or searched in every named case.
    /// </summary>
    public void SeleccionItemsEntry(string nameControl, string valor)
    {
        switch (nameControl)
        {
            case "Pentry_vehiculo":
                // The vehicle case runs only after a brand is picked. Otherwise nothing is matched
                // here, and only the empty-entry fallback at the end can fill the field.
                if (Pentry_brand_id.SelectedItem != null)
                {
                    List<Vehiculos> vehiculos = new List<Vehiculos>();
                    // Splitting on single spaces turns a run of spaces into empty strings, and the
                    // check below skips those.
                    string[] subvalores = valor.Split(' ');

                    foreach (var palabra in subvalores)
                    {
                        if (palabra != "")
                        {
                            try
                            {
                                // The word itself is the pattern, so "AV°SUR" becomes "AV.*SUR"
                                // and matches any description that has "AV" with "SUR" somewhere
                                // after it. Only the first suggestion each word hits is kept, and
                                // one suggestion hit by two words is added twice. A word that is
                                // not a valid pattern makes Regex.IsMatch throw, and the catch
                                // just moves on to the next word.
                                Vehiculos vehiculo = sugerenciasVehiculo.FirstOrDefault(items => Regex.IsMatch(items.car_dx, palabra.Replace('°'.ToString(), ".*")));
                                if (vehiculo != null)
                                {
                                    vehiculos.Add(vehiculo);
                                }
                            }
                            catch (Exception erre)
                            {
                                string rr = erre.Message;
                            }
                        }
                    }
                   
                    // Duplicate hits count here, so two words that hit the same vehicle also take
                    // this branch.
                    if (vehiculos.Count > 1)
                    {
                        // When several vehicles hit and the brand picker is at index 0, the entry
                        // text is left as it was.
                        if (Pentry_brand_id.SelectedIndex > 0)
                        {
                            Brands marca = (Brands)Pentry_brand_id.SelectedItem;
                            // The preferred hit does not contain the brand name and appears
                            // verbatim in the input. Example: brand "FORD", input "RANGER XL
                            // 2010", hits "FORD RANGER" and "RANGER XL". The first contains
                            // "FORD", so "RANGER XL" is chosen.
                            Vehiculos ved = vehiculos.FirstOrDefault(item => !item.car_dx.Contains(marca.brand_dx) && valor.Contains(item.car_dx));
                            if (ved == null)
                            {
                                // The second pass drops the verbatim-in-input rule. If it also
                                // finds nothing, the first hit is used.
                                ved = vehiculos.FirstOrDefault(item => !item.car_dx.Contains(marca.brand_dx));
                            }
                            Pentry_vehiculo.Text = (ved != null ? ved.car_dx : vehiculos[0].car_dx);
                        }
                    }
                    else if (vehiculos.Count > 0)
                    {
                        // A single hit is written as it is, whatever the brand picker shows.
                        Pentry_vehiculo.Text = vehiculos[0].car_dx;
                    }
                }
                break;


            // The origin colony case matches against sugerenciasColoniaOrigen and needs a
            // municipality selected.
            case "Pentry_colonia_dx":
                if (Pentry_municipio_dx.SelectedItem != null)
                {
                    List<Colonies> colonias = new List<Colonies>();
                    List<string> palabas_val = valor.Split(' ').ToList();

                    // Any comma switches the split to comma segments. Each segment keeps its inner
                    // and leading spaces and is matched as a whole phrase.
                    if (valor.Contains(","))
                    {
                        palabas_val = valor.Split(',').ToList();
                    }

                    foreach (var palabra in palabas_val)
                    {
                        // Only the word that starts a phrase must be longer than four characters,
                        // so "SUR" is never tried alone. The words that follow it in the pair and
                        // triple patterns are used as they are.
                        if (palabra != "" && palabra.Length > 4)
                        {
                            try
                            {
                                Colonies colonia = sugerenciasColoniaOrigen.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*")));
                                if (valor.Contains(","))
                                {
                                    // For comma input the test also runs the other way, with the
                                    // suggestion text as the pattern. The segment " COL. CENTRO"
                                    // then hits the suggestion "CENTRO", because "CENTRO" occurs
                                    // inside the segment.
                                    colonia = sugerenciasColoniaOrigen.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*")) || Regex.IsMatch(palabra.Replace('°'.ToString(), ".*"), items.colony_dx));
                                }

                                if (colonia != null)
                                {
                                    colonias.Add(colonia);
                                }

                                // When a next word exists, the pair joined by a space is tried. A
                                // pair hit is added and the entry just before it is removed, so
                                // the more specific colony takes its place. IndexOf gives the
                                // first position of the word, so a repeated word always pairs with
                                // the words after its first occurrence.
                                if (palabas_val.IndexOf(palabra) < palabas_val.Count() - 1)
                                {
                                    colonia = sugerenciasColoniaOrigen.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*") + " " + palabas_val[palabas_val.IndexOf(palabra) + 1].Replace('°'.ToString(), ".*")));
                                    if (colonia != null)
                                    {
                                        colonias.Add(colonia);
                                        // Eliminar elementos existentes que tienen solo uno de los subelementos
                                        colonias.Remove(colonias[colonias.Count() - 2]);
                                    }
                                }

                                // A three-word phrase is tried the same way when two more words
                                // follow. For example, "LOMAS", "DEL" and "VALLE" build the
                                // pattern "LOMAS DEL VALLE", and a hit again displaces the entry
                                // before it.
                                if (palabas_val.IndexOf(palabra) < palabas_val.Count() - 2)
                                {

                                    colonia = sugerenciasColoniaOrigen.FirstOrDefault(items =>
                                    {
                                        string dt = items.colony_dx;
                                        return Regex.IsMatch(dt, $"{palabra.Replace('°'.ToString(), ".*")} {palabas_val[palabas_val.IndexOf(palabra) + 1].Replace('°'.ToString(), ".*")} {palabas_val[palabas_val.IndexOf(palabra) + 2].Replace('°'.ToString(), ".*")}");
                                    });
                                    if (colonia != null)
                                    {
                                        colonias.Add(colonia);
                                        // Eliminar elementos existentes que tienen solo uno de los subelementos
                                        colonias.Remove(colonias[colonias.Count() - 2]);
                                    }
                                }
                            }
                            catch (Exception erre)
                            {
                                string rr = erre.Message;
                            }
                        }
                    }
                    // When several colonies remain, the municipality picker decides. At
                    // SelectedIndex 0 the entry keeps its current text.
                    if (colonias.Count > 1)
                    {
                        if (Pentry_municipio_dx.SelectedIndex > 0)
                        {
                            Cities cities = (Cities)Pentry_municipio_dx.SelectedItem;
                            // The preferred candidate does not contain the city name and is found
                            // verbatim in the input. Otherwise the first candidate is used.
                            Colonies ved = colonias.FirstOrDefault(item => !item.colony_dx.Contains(cities.city_dx) && valor.Contains(item.colony_dx));
                            Pentry_colonia_dx.Text = (ved != null ? ved.colony_dx : colonias[0].colony_dx);
                        }
                    }
                    else if (colonias.Count > 0)
                    {
                        Pentry_colonia_dx.Text = colonias[0].colony_dx;
                    }
                    else
                    {
                        // With no candidate the raw input is written, so the entry ends up empty
                        // here only when the input was empty.
                        Pentry_colonia_dx.Text = valor;
                    }

                    // The colony's Completed handler runs only once some text has been written.
                    if (!String.IsNullOrEmpty(Pentry_colonia_dx.Text))
                    {
                        Pentry_colonia_dx_Completed(Pentry_colonia_dx, new EventArgs());
                    }
                }
                break;

            // The destination colony case uses the same steps, against sugerenciasColoniaDestino
            // and gated on the destination municipality picker.
            case "Pentry_d_colonia_dx":
                if (Pentry_d_municipio_dx.SelectedItem != null)
                {
                    List<Colonies> colonias = new List<Colonies>();
                    List<string> palabas_val = valor.Split(' ').ToList();

                    if (valor.Contains(","))
                    {
                        palabas_val = valor.Split(',').ToList();
                    }

                    foreach (var palabra in palabas_val)
                    {
                        if (palabra != "" && palabra.Length > 4)
                        {
                            try
                            {
                                Colonies colonia = sugerenciasColoniaDestino.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*")));
                                if (valor.Contains(","))
                                {
                                    colonia = sugerenciasColoniaDestino.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*")) || Regex.IsMatch(palabra.Replace('°'.ToString(), ".*"), items.colony_dx));
                                }

                                if (colonia != null)
                                {
                                    colonias.Add(colonia);
                                }

                                if (palabas_val.IndexOf(palabra) < palabas_val.Count() - 1)
                                {
                                    colonia = sugerenciasColoniaDestino.FirstOrDefault(items => Regex.IsMatch(items.colony_dx, palabra.Replace('°'.ToString(), ".*") + " " + palabas_val[palabas_val.IndexOf(palabra) + 1].Replace('°'.ToString(), ".*")));
                                    if (colonia != null)
                                    {
                                        colonias.Add(colonia);
                                        // Eliminar elementos existentes que tienen solo uno de los subelementos
                                        colonias.Remove(colonias[colonias.Count() - 2]);
                                    }
                                }

                                if (palabas_val.IndexOf(palabra) < palabas_val.Count() - 2)
                                {

                                    colonia = sugerenciasColoniaDestino.FirstOrDefault(items =>
                                    {
                                        string dt = items.colony_dx;
                                        return Regex.IsMatch(dt, $"{palabra.Replace('°'.ToString(), ".*")} {palabas_val[palabas_val.IndexOf(palabra) + 1].Replace('°'.ToString(), ".*")} {palabas_val[palabas_val.IndexOf(palabra) + 2].Replace('°'.ToString(), ".*")}");
                                    });
                                    if (colonia != null)
                                    {
                                        colonias.Add(colonia);
                                        // Eliminar elementos existentes que tienen solo uno de los subelementos
                                        colonias.Remove(colonias[colonias.Count() - 2]);
                                    }
                                }
                            }
                            catch (Exception erre)
                            {
                                string rr = erre.Message;
                            }
                        }
                    }

                    // The same choice rules as the origin colony apply, using the destination
                    // municipality.
                    if (colonias.Count > 1)
                    {
                        if (Pentry_d_municipio_dx.SelectedIndex > 0)
                        {
                            Cities cities = (Cities)Pentry_d_municipio_dx.SelectedItem;
                            Colonies ved = colonias.FirstOrDefault(item => !item.colony_dx.Contains(cities.city_dx) && valor.Contains(item.colony_dx));
                            Pentry_d_colonia_dx.Text = (ved != null ? ved.colony_dx : colonias[0].colony_dx);
                        }
                    }
                    else if (colonias.Count > 0)
                    {
                        Pentry_d_colonia_dx.Text = colonias[0].colony_dx;
                    }
                    else
                    {
                        Pentry_d_colonia_dx.Text = valor;
                    }
                    // Pentry_d_colonia_dx_Completed rebuilds sugerenciasCalleDestino from the
                    // colony held in the entry's BindingContext. Pentry_d_colonia_dx_TextChanged
                    // sets that BindingContext only when the text equals a suggestion exactly, so
                    // a raw, unmatched input loads no streets.
                    if (!String.IsNullOrEmpty(Pentry_d_colonia_dx.Text))
                    {
                        Pentry_d_colonia_dx_Completed(Pentry_d_colonia_dx, new EventArgs());
                    }
                }
                break;

            // Any exception while matching or choosing ends in the catch, which writes the raw
            // input.
            case "Pentry_calle_dx":
                try
                {
                    // While sugerenciasCalleOrigen is null nothing is written here, and the
                    // fallback at the end handles the entry.
                    if (sugerenciasCalleOrigen != null)
                    {
                        List<Streets> calles = new List<Streets>();
                        string[] subvalores = valor.Split(' ');

                        // As in the colony cases, a comma switches the split to whole comma
                        // segments.
                        if (valor.Contains(","))
                        {
                            subvalores = valor.Split(',');
                        }

                        foreach (var palabra in subvalores)
                        {
                            // Street words must be longer than five characters, a stricter limit
                            // than the one used for colonies.
                            if (palabra != "" && palabra.Length > 5)
                            {
                                Streets calle = sugerenciasCalleOrigen.FirstOrDefault(items => Regex.IsMatch(items.street_dx, palabra.Replace('°'.ToString(), ".*")));
                                if (valor.Contains(","))
                                {
                                    // For comma input the reverse test is added, with the street
                                    // text as the pattern searched inside the segment.
                                    calle = sugerenciasCalleOrigen.FirstOrDefault(items => Regex.IsMatch(items.street_dx, palabra.Replace('°'.ToString(), ".*")) || Regex.IsMatch(palabra.Replace('°'.ToString(), ".*"), items.street_dx));

                                }
                                if (calle != null)
                                {
                                    calles.Add(calle);
                                }
                            }
                        }

                        // With several hits, a street that does not contain the current colony
                        // text and appears verbatim in the input comes first.
                        if (calles.Count > 1)
                        {

                            string colonias = Pentry_colonia_dx.Text;
                            Streets ved = calles.FirstOrDefault(item => !item.street_dx.Contains(colonias) && valor.Contains(item.street_dx));
                            if (ved == null)
                            {
                                // Otherwise one word narrows the choice. If the input already
                                // holds ".*", the first space-separated word that contains it is
                                // used; that word always exists, because ".*" has no space in it.
                                if (valor.Contains(".*"))
                                {
                                    var palabra = valor.Split(' ').ToList().First(item => item.Contains(".*"));
                                    ved = calles.FirstOrDefault(item => !item.street_dx.Contains(colonias) && Regex.IsMatch(item.street_dx, palabra));

                                }
                                else
                                {
                                    string[] a = valor.Split(' ');
                                    // Otherwise the last word is used. "AV JUAREZ " splits into
                                    // "AV", "JUAREZ" and "", so the trailing empty piece is passed
                                    // over and "JUAREZ" is used.
                                    var palabra = a[a.Length - 1] == "" ? a[a.Length - 2] : a[a.Length - 1];
                                    ved = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));
                                }
                            }
                            // When no hit survives the narrowing, the raw input is kept instead of
                            // a street being guessed.
                            Pentry_calle_dx.Text = (ved != null ? ved.street_dx : valor);
                        }
                        else if (calles.Count > 0)
                        {
                            // With a single hit the narrowing word only confirms it. The list
                            // holds one street, so the text becomes that street when the word
                            // matches it, and the raw input when it does not.
                            Streets calle = calles[0];
                            if (valor.Contains(".*"))
                            {
                                var palabra = valor.Split(' ').ToList().First(item => item.Contains(".*"));
                                calle = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));

                            }
                            else
                            {
                                string[] a = valor.Split(' ');
                                var palabra = a[a.Length - 1] == "" ? a[a.Length - 2] : a[a.Length - 1];
                                calle = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));
                            }
                            Pentry_calle_dx.Text = (calle != null ? calles[0].street_dx : valor);
                        }
                        else
                        {
                            Pentry_calle_dx.Text = valor;
                        }
                    }
                }
                catch
                {
                    // This also covers an input with no words, where reading the second-to-last
                    // piece fails.
                    Pentry_calle_dx.Text = valor;
                }

                break;
            // Destination streets follow the origin logic but always split on spaces, with no
            // comma segments and no reverse pattern test.
            case "Pentry_d_calle_dx":
                try
                {
                    if (sugerenciasCalleDestino != null)
                    {
                        List<Streets> calles = new List<Streets>();
                        string[] subvalores = valor.Split(' ');

                        foreach (var palabra in subvalores)
                        {
                            if (palabra != "" && palabra.Length > 5)
                            {
                                Streets calle = sugerenciasCalleDestino.FirstOrDefault(items => Regex.IsMatch(items.street_dx, palabra.Replace('°'.ToString(), ".*")));

                                if (calle != null)
                                {
                                    calles.Add(calle);
                                }
                            }
                        }

                        if (calles.Count > 1)
                        {

                            string colonias = Pentry_d_colonia_dx.Text;
                            Streets ved = calles.FirstOrDefault(item => !item.street_dx.Contains(colonias) && valor.Contains(item.street_dx));
                            if (ved == null)
                            {
                                if (valor.Contains(".*"))
                                {
                                    var palabra = valor.Split(' ').ToList().First(item => item.Contains(".*"));
                                    ved = calles.FirstOrDefault(item => !item.street_dx.Contains(colonias) && Regex.IsMatch(item.street_dx, palabra));

                                }
                                else
                                {
                                    string[] a = valor.Split(' ');
                                    var palabra = a[a.Length - 1] == "" ? a[a.Length - 2] : a[a.Length - 1];
                                    ved = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));
                                }
                            }
                            Pentry_d_calle_dx.Text = (ved != null ? ved.street_dx : valor);
                        }
                        else if (calles.Count > 0)
                        {
                            Streets calle = calles[0];
                            if (valor.Contains(".*"))
                            {
                                var palabra = valor.Split(' ').ToList().First(item => item.Contains(".*"));
                                calle = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));

                            }
                            else
                            {
                                string[] a = valor.Split(' ');
                                var palabra = a[a.Length - 1] == "" ? a[a.Length - 2] : a[a.Length - 1];
                                calle = calles.FirstOrDefault(item => Regex.IsMatch(item.street_dx, palabra));
                            }
                            Pentry_d_calle_dx.Text = (calle != null ? calles[0].street_dx : valor);
                        }
                        else
                        {
                            Pentry_d_calle_dx.Text = valor;
                        }
                    }
                }
                catch
                {
                    Pentry_d_calle_dx.Text = valor;
                }

                break;
            default:

                break;
        }

        // Every case, the default included, reaches this fallback, which fills the entry only if
        // it is still empty. A name that does not resolve to an Entry fails here.
        Entry E = (Entry)FindByName(nameControl);

        if (E.Text == "" || E.Text == null)
        {

            // Colony entries take the comma segment that holds "COL. ", with that prefix removed
            // and the spaces trimmed. "AV JUAREZ 10, COL. CENTRO, CP 1" gives "CENTRO", and when
            // several segments hold the prefix, the last one wins.
            if (valor.Contains("COL. "))
            {
                if (nameControl == "Pentry_colonia_dx" || nameControl == "Pentry_d_colonia_dx")
                {
                    foreach (var item in valor.Split(','))
                    {
                        if (item.Contains("COL. "))
                        {
                            E.Text = item.Replace("COL. ", "").TrimStart(' ').TrimEnd(' ');
                        }
                    }

                    // Returning here skips the plain trimmed fallback at the end.
                    return;
                }
            }
           
            // A street entry takes the first comma segment when the second segment is the colony:
            // "AV JUAREZ 10, COL. CENTRO" gives "AV JUAREZ 10". Otherwise it takes the whole
            // input, trimmed.
            if (valor.Contains("COL. "))
            {
                if (nameControl == "Pentry_calle_dx" || nameControl == "Pentry_d_calle_dx")
                {
                    string[] a = valor.Split(',');
                    E.Text = a.Length > 1 && a[1].Contains("COL. ") ? a[0].TrimStart(' ').TrimEnd(' '):valor.TrimStart(' ').TrimEnd(' ');
                    return;
                }
            }




            // Any other empty entry gets the input with its leading and trailing spaces removed.
            // Tabs and other whitespace are kept.
            E.Text = valor.TrimStart(' ').TrimEnd(' ');
        }
    }
}
