/*
 * Keeps the eight question ids and the answers given in one mission run in static arrays shared
 * across the game, addressed through 1-based slots.
 */
using UnityEngine;

public static class MissionAnswerLog
{
    // as 8 perguntas sorteadas na missão
    public static int[] PerguntaIds = new int[8];

    // resposta dada em cada slot
    public static string[] RespostasDadas = new string[8];

    public static void Reset()
    {
        ResetLog();
    }

    /// <summary>
    /// Sentinels are -1 for no question and "" for no answer; before the first reset, ids are 0 and
    /// answers are null.
    /// </summary>
    public static void ResetLog()
    {
        for (int i = 0; i < 8; i++)
        {
            PerguntaIds[i] = -1;
            RespostasDadas[i] = "";
        }
    }

    /// <summary>
    /// Slots outside 1..8 are ignored silently, and the getters return -1 or "" for them.
    /// </summary>
    public static void SetPergunta(int idx1a8, int idPergunta)
    {
        int i = idx1a8 - 1;
        if (i < 0 || i >= 8) return;
        PerguntaIds[i] = idPergunta;
    }

    public static void SetResposta(int idx1a8, string resposta)
    {
        int i = idx1a8 - 1;
        if (i < 0 || i >= 8) return;
        RespostasDadas[i] = resposta;
    }

    public static int GetPergunta(int idx1a8)
    {
        int i = idx1a8 - 1;
        if (i < 0 || i >= 8) return -1;
        return PerguntaIds[i];
    }

    public static string GetResposta(int idx1a8)
    {
        int i = idx1a8 - 1;
        if (i < 0 || i >= 8) return "";
        return RespostasDadas[i];
    }

    /// <summary>
    /// Erradas = respondidas - certas.
    /// Se certas > respondidas (desalinhado), devolve 0.
    /// </summary>
    public static int GetErradas(int certas)
    {
        // For example, five non-blank answers with certas 3 give 2, while certas 6 gives -1, which
        // is clamped to 0.
        int respondidas = 0;

        for (int i = 0; i < 8; i++)
        {
            // Se tem texto, foi RESPONDIDA (certa, errada ou timeout)
            if (!string.IsNullOrWhiteSpace(RespostasDadas[i]))
                respondidas++;
        }

        int erradas = respondidas - certas;
        return Mathf.Max(0, erradas);
    }

    public static int GetTotalRespondidas()
    {
        int n = 0;
        for (int i = 0; i < 8; i++)
            if (!string.IsNullOrWhiteSpace(RespostasDadas[i])) n++;
        return n;
    }
}
