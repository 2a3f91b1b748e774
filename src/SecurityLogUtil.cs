/*
 * Masks credentials in text before it is logged. Redact rewrites a fixed set of JSON fields and
 * URL query parameters to a placeholder, and MaskToken hides a whole token behind the same
 * placeholder.
 */
using System.Text.RegularExpressions;

public static class SecurityLogUtil
{
    // Oculta auth_token, token_sessao, passwords e query params sensíveis em JSON/URL
    public static string Redact(string text)
    {
        // Null becomes an empty string, while whitespace-only text comes back unchanged. The JSON
        // patterns match only double-quoted string values, and the replacement drops any spacing
        // around the colon.
        if (string.IsNullOrWhiteSpace(text))
            return text ?? "";

        // JSON: "auth_token":"..."
        text = Regex.Replace(
            text,
            "\"auth_token\"\\s*:\\s*\"[^\"]*\"",
            "\"auth_token\":\"[REDACTED]\"",
            RegexOptions.IgnoreCase
        );

        // JSON: "token_sessao":"..."
        text = Regex.Replace(
            text,
            "\"token_sessao\"\\s*:\\s*\"[^\"]*\"",
            "\"token_sessao\":\"[REDACTED]\"",
            RegexOptions.IgnoreCase
        );

        // JSON: "password":"..."
        text = Regex.Replace(
            text,
            "\"password\"\\s*:\\s*\"[^\"]*\"",
            "\"password\":\"[REDACTED]\"",
            RegexOptions.IgnoreCase
        );

        // JSON: "nova_password":"..."
        text = Regex.Replace(
            text,
            "\"nova_password\"\\s*:\\s*\"[^\"]*\"",
            "\"nova_password\":\"[REDACTED]\"",
            RegexOptions.IgnoreCase
        );

        // URL query: ?auth_token=...
        text = Regex.Replace(
            text,
            "auth_token=[^&\\s]+",
            "auth_token=[REDACTED]",
            RegexOptions.IgnoreCase
        );

        // URL query: ?token_sessao=...
        text = Regex.Replace(
            text,
            "token_sessao=[^&\\s]+",
            "token_sessao=[REDACTED]",
            RegexOptions.IgnoreCase
        );

        // The query patterns also match inside longer parameter names ending in the same text, and
        // each value ends at '&' or whitespace.
        return text;
    }

    public static string MaskToken(string token)
    {
        // No character of the token is ever revealed; the result only tells a blank token apart
        // from a present one.
        if (string.IsNullOrWhiteSpace(token))
            return "(vazio)";
        return "[REDACTED]";
    }
}
