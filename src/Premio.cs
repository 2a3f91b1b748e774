using System;

// Prémio usado pelo ResultadosServiceMock
public class Premio
{
    public int id_premio;
    public string nome_premio;
    public DateTime data_termino;
}
