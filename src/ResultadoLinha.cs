using System;

// Linha de resultado usada pelo ResultadosServiceMock
public class ResultadoLinha
{
    public int id_usuario;
    public int id_premio;
    public string nickname;
    public int numero_respostas_certas;
    public int numero_pontos_total;
    public int tempo_total;
    public DateTime data_criacao;
}
