/*
 * Builds an offline list of placeholder questions with porLocalizacao entries for each of the
 * twelve locations, without any network call. Each entry rotates through three easy questions. The
 * default of 10 gives 120 questions, and a value of 0 or less gives an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PerguntasServiceMock
{
    private static readonly string[] Localizacoes = new[]
    {
        "Europa",
        "Africa",
        "Asia",
        "AmericaNorte",
        "AmericaSul",
        "Oceania",
        "Antartida",
        "OceanoAtlantico",
        "OceanoPacifico",
        "OceanoIndico",
        "OceanoArtico",
        "OceanoAntartico"
    };

    public static List<PerguntaDTO> GetPerguntasMock(int porLocalizacao = 10)
    {
        List<PerguntaDTO> lista = new List<PerguntaDTO>();

        // The id keeps counting across locations, so ids run from 1 to 12 × porLocalizacao with no
        // repeats.
        int id = 1;

        foreach (string loc in Localizacoes)
        {
            for (int i = 1; i <= porLocalizacao; i++)
            {
                PerguntaDTO p = new PerguntaDTO
                {
                    id_pergunta = id++,
                    localizacao = loc,
                    pergunta = $"[{loc}] Pergunta fácil #{i}: Qual é a cor do céu num dia limpo?",
                    hipotese1 = "Azul",
                    hipotese2 = "Verde",
                    hipotese3 = "Roxo",
                    resposta_certa = "1"
                };

                // The question is chosen by i % 3: i=1 gives the sky question, i=2 the week
                // question, i=3 the planet question, and i=4 starts the cycle again.
                if (i % 3 == 2)
                {
                    p.pergunta = $"[{loc}] Pergunta fácil #{i}: Quantos dias tem uma semana?";
                    p.hipotese1 = "5";
                    p.hipotese2 = "7";
                    p.hipotese3 = "10";
                    // resposta_certa is a string holding the 1-based number of the correct
                    // hipotese, so "2" points to "7".
                    p.resposta_certa = "2";
                }
                else if (i % 3 == 0)
                {
                    p.pergunta = $"[{loc}] Pergunta fácil #{i}: Qual é o planeta em que vivemos?";
                    p.hipotese1 = "Marte";
                    p.hipotese2 = "Terra";
                    p.hipotese3 = "Júpiter";
                    p.resposta_certa = "2";
                }

                lista.Add(p);
            }
        }

        Debug.Log($"[PerguntasServiceMock] Geradas {lista.Count} perguntas.");
        return lista;
    }
}
