/*
 * Keeps the prize list and the time it was last stored in static fields shared by the whole
 * process. Set stamps the time, Clear resets it to MinValue, and TemCacheValida compares the age
 * of that stamp against a limit.
 */
using System.Collections.Generic;
using QUAVITOR.Models;

public static class PremiosRuntimeStore
{
    public static List<PremioModelDTO> premios = new List<PremioModelDTO>();
    public static System.DateTime ultimaAtualizacao = System.DateTime.MinValue;

    // Devolve true se ainda houver cache válida (ex: 60 segundos)
    public static bool TemCacheValida(int segundos = 60)
    {
        // An empty list never counts as valid, even if it was stored just now.
        if (premios == null || premios.Count == 0)
            return false;

        // With data stored 30 seconds ago and the default limit of 60, the check returns true. At
        // 60 seconds or more it returns false.
        return (System.DateTime.Now - ultimaAtualizacao).TotalSeconds < segundos;
    }

    public static void Set(List<PremioModelDTO> lista)
    {
        premios = lista ?? new List<PremioModelDTO>();
        ultimaAtualizacao = System.DateTime.Now;
    }

    public static List<PremioModelDTO> Get()
    {
        return premios ?? new List<PremioModelDTO>();
    }

    public static void Clear()
    {
        premios = new List<PremioModelDTO>();
        ultimaAtualizacao = System.DateTime.MinValue;
    }
}
