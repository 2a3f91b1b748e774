/*
 * Reads the prize end date from PlayerPrefs and tells whether the local clock has reached it.
 * DateTime.MinValue means no end date; it is used when the string is blank or fails to parse, and
 * then MissaoTerminouAgora returns false.
 */
using System;
using UnityEngine;

public static class MissionTimeRuntime
{
    public static string DataTerminoRaw = "";
    public static DateTime DataTermino = DateTime.MinValue;

    public static void CarregarDePlayerPrefs()
    {
        DataTerminoRaw = PlayerPrefs.GetString("premio_atual_data_termino", "");

        if (!string.IsNullOrWhiteSpace(DataTerminoRaw))
        {
            if (DateTime.TryParse(DataTerminoRaw, out DateTime parsed))
            {
                DataTermino = parsed;
            }
            else
            {
                DataTermino = DateTime.MinValue;
            }
        }
        else
        {
            DataTermino = DateTime.MinValue;
        }
    }

    public static bool MissaoTerminouAgora()
    {
        if (DataTermino == DateTime.MinValue)
            return false;

        return DateTime.Now >= DataTermino;
    }

    /// <summary>
    /// Clears memory only; the PlayerPrefs string stays, so the next load restores it.
    /// </summary>
    public static void Limpar()
    {
        DataTerminoRaw = "";
        DataTermino = DateTime.MinValue;
    }
}
