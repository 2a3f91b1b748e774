// Resumo de um prémio (com o vencedor) usado pelo ResultadosServiceMock
public class ResultadoPremioResumo
{
    public Premio premio;
    public ResultadoLinha vencedor;
}
