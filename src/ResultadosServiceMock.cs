/*
 * Keeps static in-memory lists of prizes and result rows, built once in the static constructor,
 * and answers queries over them with LINQ. The queries return ended prizes newest first, the
 * ranked rows for one prize, and a summary that pairs a prize with its top row. GetResumoPremio
 * reuses the ranking query, so both follow the same ordering rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ResultadosServiceMock
{
    static List<Premio> premios;
    static List<ResultadoLinha> resultados;

    static ResultadosServiceMock()
    {
        // End dates are relative to the moment the class is first touched, so id 88 stays out of
        // the ended list until two days after that.
        premios = new List<Premio>
        {
            new Premio { id_premio = 456, nome_premio = "iPhone 17 Pro", data_termino = DateTime.Now.AddDays(-1) },
            new Premio { id_premio = 12,  nome_premio = "Headphones",    data_termino = DateTime.Now.AddHours(-3) },
            new Premio { id_premio = 88,  nome_premio = "PS6",           data_termino = DateTime.Now.AddDays(2) } // ainda não terminou
        };

        resultados = new List<ResultadoLinha>
        {
            // premio 456 -> vence 545 com 10 certas e 1000 pontos
            new ResultadoLinha { id_usuario = 545, id_premio = 456, nickname = "jogador123", numero_respostas_certas = 10, numero_pontos_total = 1000, tempo_total = 320, data_criacao = DateTime.Now.AddDays(-1) },
            new ResultadoLinha { id_usuario = 12,  id_premio = 456, nickname = "ana",      numero_respostas_certas = 10, numero_pontos_total = 900,  tempo_total = 300, data_criacao = DateTime.Now.AddDays(-1) },
            new ResultadoLinha { id_usuario = 77,  id_premio = 456, nickname = "rui",      numero_respostas_certas = 8,  numero_pontos_total = 1200, tempo_total = 280, data_criacao = DateTime.Now.AddDays(-1) },

            // premio 12 tem empate -> menor tempo ganha
            new ResultadoLinha { id_usuario = 3, id_premio = 12, nickname = "maria", numero_respostas_certas = 7, numero_pontos_total = 700, tempo_total = 400, data_criacao = DateTime.Now.AddHours(-3) },
            new ResultadoLinha { id_usuario = 4, id_premio = 12, nickname = "jogador123", numero_respostas_certas = 7, numero_pontos_total = 700, tempo_total = 390, data_criacao = DateTime.Now.AddHours(-3) },
            new ResultadoLinha { id_usuario = 5, id_premio = 12, nickname = "ze", numero_respostas_certas = 6, numero_pontos_total = 900, tempo_total = 500, data_criacao = DateTime.Now.AddHours(-3) }
        };
    }

    // Lista de prémios já terminados, mais recentes primeiro
    public static List<Premio> GetPremiosTerminados()
    {
        // Reading the clock once gives every comparison the same instant, and <= counts a prize
        // ending exactly now as ended.
        var now = DateTime.Now;

        return premios
            .Where(p => p.data_termino <= now)
            .OrderByDescending(p => p.data_termino)
            .ToList();
    }

    // Resultados de um prémio ordenados pelo critério do ranking (1º acertos, 2º pontos, 3º tempo)
    public static List<ResultadoLinha> GetResultadosPorPremioOrdenados(int idPremio)
    {
        // For prize 12, users 4 and 3 tie on 7 correct answers and 700 points, and the lower
        // tempo_total puts 390 before 400. User 5 ranks last despite 900 points because correct
        // answers are compared first.
        return resultados
            .Where(r => r.id_premio == idPremio)
            .OrderByDescending(r => r.numero_respostas_certas)
            .ThenByDescending(r => r.numero_pontos_total)
            .ThenBy(r => r.tempo_total)
            .ToList();
    }

    // Resumo para o botão: vencedor = 1º da lista ordenada
    public static ResultadoPremioResumo GetResumoPremio(int idPremio)
    {
        var premio = premios.FirstOrDefault(x => x.id_premio == idPremio);
        // An unknown id gives null rather than an empty summary.
        if (premio == null) return null;

        var lista = GetResultadosPorPremioOrdenados(idPremio);
        // A prize with no rows, such as 88, gets a summary with a null winner.
        var vencedor = lista.Count > 0 ? lista[0] : null;

        return new ResultadoPremioResumo
        {
            premio = premio,
            vencedor = vencedor
        };
    }
}
