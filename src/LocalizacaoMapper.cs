/// <summary>
/// Maps Portuguese continent and ocean names, as stored in the database, to accent-free identifiers
/// without spaces, so "América do Sul" becomes "AmericaSul". Blank input yields an empty string.
/// Matching is exact and case-sensitive after trimming. Unlisted names only lose their spaces and
/// keep their accents, so "Europa Central" becomes "EuropaCentral".
/// </summary>
public static class LocalizacaoMapper
{
    public static string NormalizarLocalizacaoBD(string loc)
    {
        if (string.IsNullOrWhiteSpace(loc)) return "";

        switch (loc.Trim())
        {
            case "África":          return "Africa";
            case "Ásia":            return "Asia";
            case "América do Norte":return "AmericaNorte";
            case "América do Sul":  return "AmericaSul";
            case "Oceânia":         return "Oceania";
            case "Antártida":       return "Antartida";
            case "Oceano Índico":   return "OceanoIndico";
            case "Oceano Ártico":   return "OceanoArtico";
            case "Oceano Atlântico":return "OceanoAtlantico";
            case "Oceano Pacífico": return "OceanoPacifico";
            case "Oceano Antártico":return "OceanoAntartico";
            default:                return loc.Replace(" ", "").Trim();
        }
    }
}
