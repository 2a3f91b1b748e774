/*
 * Declares serializable, field-only classes for the results API replies: a prize list, a per-prize
 * summary with winners, ranking and enrolled players, and a claim reply.
 * ResultadoPremiosListaResponse is the type ResultadosSceneManager caches and pages through.
 */
using System;
using PremioDTO = QUAVITOR.Models.PremioModelDTO;

[Serializable]
public class ResultadoPremiosListaResponse
{
    public bool ok;
    public string msg;
    public ResultadoPremioListaItem[] premios;
}

[Serializable]
public class ResultadoPremioListaItem : PremioDTO
{
    // Campos próprios de resultados.
    public ResultadoLinhaApi[] vencedores;
}

[Serializable]
public class ResultadoPremioResumoApi
{
    public bool ok;
    public string msg;
    public PremioDTO premio;

    public string tipo_resultado;
    public string mensagem;
    public int cancelada_sem_inscritos;
    public int tem_resultados;
    public int tem_inscritos;
    public int pode_abrir_detalhe_resultado;

    public float valor_por_vencedor;
    public ResultadoLinhaApi[] vencedores;
    public ResultadoLinhaApi[] ranking;
    public ResultadoInscritoApi[] inscritos;
}

[Serializable]
public class ResultadoLinhaApi
{
    public int id_resultado;
    public int id_usuario;
    public string nickname;

    public int numero_respostas_certas;
    public int numero_pontos_total;
    public int tempo_total;
    public int tempo_total_centisegundos;

    /// <summary>
    /// Dates are kept as strings, so any parsing happens wherever they are used.
    /// </summary>
    public string data_resultado;
    public string data_reivindicacao;
}

[Serializable]
public class ResultadoInscritoApi
{
    public int id_resultado;
    public int id_usuario;
    public string nickname;
    public string jogou;

    public int tokens_devolvidos;
    public string data_inscricao;
    public string data_resultado;
}

[Serializable]
public class ReivindicarPremioResponse
{
    public bool ok;
    public string msg;

    public int id_resultado;
    public int id_premio;
    public string data_reivindicacao;

    public int email_admin_ok;
    public int email_premiado_ok;
}
