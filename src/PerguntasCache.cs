/*
 * Keeps an in-memory pool of questions grouped by trimmed location name, with each group shuffled
 * and cut to a fixed size, and hands out questions per location without repeats until that
 * location's pool is used up. CarregarPorLocalizacao must run before SorteiaNaoRepetida, since
 * SorteiaNaoRepetida reads both dictionaries it fills. An unknown or empty location falls back to
 * any cached question. A separate id index, filled by IndexarPorId, serves TryGetById
 * independently of the location pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PerguntasCache
{
    private static Dictionary<string, List<PerguntaDTO>> perguntasPorLocal
        = new Dictionary<string, List<PerguntaDTO>>();

    /// <summary>
    /// Ids already handed out per location. Each set is created empty alongside its list in
    /// perguntasPorLocal, so both dictionaries share the same keys.
    /// </summary>
    private static Dictionary<string, HashSet<int>> usadosPorLocal
        = new Dictionary<string, HashSet<int>>();

    private static Dictionary<int, PerguntaDTO> porId
        = new Dictionary<int, PerguntaDTO>();

    public static void CarregarPorLocalizacao(List<PerguntaDTO> perguntas, int porLocal = 5)
    {
        perguntasPorLocal.Clear();
        usadosPorLocal.Clear();

        if (perguntas == null)
            return;

        var grupos = perguntas
            .Where(p => p != null && !string.IsNullOrWhiteSpace(p.localizacao))
            .GroupBy(p => p.localizacao.Trim());

        foreach (var grupo in grupos)
        {
            string locKey = grupo.Key;

            // Ordering by a random key shuffles the group, then Take keeps the first porLocal
            // entries: a location with 12 questions and porLocal 5 keeps 5 random ones, and zero
            // or a negative value keeps none.
            var lista = grupo
                .Where(p => p != null)
                .OrderBy(_ => Random.value)
                .Take(porLocal)
                .ToList();

            perguntasPorLocal[locKey] = lista;
            usadosPorLocal[locKey] = new HashSet<int>();
        }

        Debug.Log($"[PerguntasCache] Carregadas perguntas por localização: {perguntasPorLocal.Count}");
    }

    public static PerguntaDTO SorteiaNaoRepetida(string localizacao)
    {
        if (string.IsNullOrWhiteSpace(localizacao))
            return SorteiaFallbackGlobal();

        localizacao = localizacao.Trim();

        if (!perguntasPorLocal.ContainsKey(localizacao))
        {
            return SorteiaFallbackGlobal();
        }

        var candidatas = perguntasPorLocal[localizacao];

        if (candidatas == null || candidatas.Count == 0)
        {
            return SorteiaFallbackGlobal();
        }

        var usados = usadosPorLocal[localizacao];

        var disponiveis = candidatas
            .Where(p => p != null && !usados.Contains(p.id_pergunta))
            .ToList();

        // Once every candidate id has been used, the set is cleared and the whole list is offered
        // again, so the cycle restarts instead of returning null.
        if (disponiveis.Count == 0)
        {
            usados.Clear();

            disponiveis = candidatas
                .Where(p => p != null)
                .ToList();

            if (disponiveis.Count == 0)
                return SorteiaFallbackGlobal();
        }

        var escolhida = disponiveis[Random.Range(0, disponiveis.Count)];
        usados.Add(escolhida.id_pergunta);
        return escolhida;
    }

    /// <summary>
    /// Draws from every cached list without touching any used set, so repeats are possible here. It
    /// returns null only when the cache holds no questions at all.
    /// </summary>
    private static PerguntaDTO SorteiaFallbackGlobal()
    {
        var todas = perguntasPorLocal.Values
            .Where(lista => lista != null)
            .SelectMany(lista => lista)
            .Where(p => p != null)
            .ToList();

        if (todas.Count == 0)
            return null;

        return todas[Random.Range(0, todas.Count)];
    }

    public static void IndexarPorId(List<PerguntaDTO> perguntas)
    {
        porId.Clear();

        if (perguntas == null)
            return;

        foreach (var p in perguntas)
        {
            if (p == null)
                continue;

            // A repeated id overwrites the earlier entry, so the last one in the list wins.
            porId[p.id_pergunta] = p;
        }
    }

    public static bool TryGetById(int idPergunta, out PerguntaDTO p)
    {
        return porId.TryGetValue(idPergunta, out p);
    }
}
