// Prémio a mostrar na DetalhesPremioScene
public static class PremioDetalheContext
{
    public static int SelectedPremioId = -1;
}
