/// <summary>
/// Tracks a run of questions in static fields: the current question starts at 1 and never moves
/// past TotalPerguntas, and correct answers are counted until ResetRun.
/// </summary>
public static class MissionRun
{
    public static int TotalPerguntas = 8;
    public static int PerguntaAtual = 1;
    public static int RespostasCertas = 0;

    public static void ResetRun()
    {
        PerguntaAtual = 1;
        RespostasCertas = 0;
    }

    public static void Acertou()
    {
        RespostasCertas++;
    }

    public static bool EstaNaUltimaPergunta()
    {
        return PerguntaAtual == TotalPerguntas;
    }

    public static void ProximaPergunta()
    {
        if (PerguntaAtual < TotalPerguntas)
            PerguntaAtual++;
    }
}
