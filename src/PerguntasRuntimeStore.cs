using System.Collections.Generic;

public static class PerguntasRuntimeStore
{
    // Perguntas carregadas da API para a missão atual
    public static List<PerguntaDTO> perguntas = new List<PerguntaDTO>();

    public static void SetAll(List<PerguntaDTO> lista)
    {
        perguntas = lista != null ? new List<PerguntaDTO>(lista) : new List<PerguntaDTO>();
    }
}
