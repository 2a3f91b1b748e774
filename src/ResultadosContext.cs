// Valores passados para a ResultadosScene2 (prémio, utilizador a destacar, provisório ou final)
public static class ResultadosContext
{
    public static int SelectedPremioId = -1;
    public static int HighlightUserId = -1;
    public static bool IsProvisorio = false;
}
