// Resultado a mostrar na DetalheResultadoScene
public static class DetalheResultadoContext
{
    public static int SelectedResultadoId = -1;
}
