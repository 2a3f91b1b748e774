using UnityEngine;

public static class PremioAtualRuntime
{
    public static int PremioId = 0;
    public static string PremioNome = "";
    public static int PremioCustoTokens = 0;

    // Lê o prémio guardado pelo MissionCardUI antes de entrar na missão
    public static void CarregarDePlayerPrefs()
    {
        PremioId = PlayerPrefs.GetInt("premio_atual_id", 0);
        PremioNome = PlayerPrefs.GetString("premio_atual_nome", "");
        PremioCustoTokens = PlayerPrefs.GetInt("premio_atual_custo_tokens", 0);
    }
}
