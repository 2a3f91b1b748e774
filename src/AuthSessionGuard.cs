using UnityEngine;
using UnityEngine.SceneManagement;

public static class AuthSessionGuard
{
    // Mensagem do backend para auth_token em falta, inválido ou expirado
    // (ex.: "Sessão inválida ou expirada. Faça login novamente.")
    public static bool IsAuthError(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
            return false;

        string m = msg.ToLowerInvariant();

        bool invalidaOuExpirada =
            m.Contains("inválid") ||
            m.Contains("invalid") ||
            m.Contains("expirad") ||
            m.Contains("expirou");

        if (m.Contains("sess"))
            return invalidaOuExpirada || m.Contains("token");

        // "Token inválido", "auth_token em falta"... (mas não "SEM_TOKENS")
        if (m.Contains("token") && !m.Contains("tokens"))
            return invalidaOuExpirada || m.Contains("em falta") || m.Contains("ausente");

        return false;
    }

    // Limpa a sessão guardada (como o LoginManager) e volta ao ecrã de login com a mensagem
    public static void ForceLogoutToLogin(string msg)
    {
        Debug.LogWarning("[AuthSessionGuard] Sessão inválida/expirada -> LoginScene.");

        // manter o rememberMe e as credenciais guardadas
        PlayerPrefs.DeleteKey("id_usuario");
        PlayerPrefs.DeleteKey("Nome");
        PlayerPrefs.DeleteKey("Nickname");
        PlayerPrefs.DeleteKey("nickname");
        PlayerPrefs.DeleteKey("Email");
        PlayerPrefs.DeleteKey("email");
        PlayerPrefs.DeleteKey("numero_tokens");
        PlayerPrefs.DeleteKey("tokens");
        PlayerPrefs.DeleteKey("sessao_ativa");
        PlayerPrefs.DeleteKey("auth_token");
        PlayerPrefs.DeleteKey("sessao_expira_em");

        if (string.IsNullOrWhiteSpace(msg))
            msg = "A sua sessão expirou. Faça login novamente.";

        // a LoginScene mostra esta mensagem ao abrir
        PlayerPrefs.SetString("login_pending_error_msg", msg);
        PlayerPrefs.Save();

        SceneManager.LoadScene("LoginScene");
    }
}
