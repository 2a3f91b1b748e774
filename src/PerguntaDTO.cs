using System;

[Serializable]
public class PerguntaDTO
{
    public int id_pergunta;     // Ex.: 12
    public string localizacao;  // Ex.: Tempestade de meteoros
    public string pergunta;     // Ex.: Qual destes...?
    public string hipotese1;    // Ex.: correto
    public string hipotese2;    // Ex.: ...
    public string hipotese3;    // Ex.: ...
    /// <summary>
    /// Gives the number of the correct hipotese field, stored as text.
    /// </summary>
    public string resposta_certa; // "1" | "2" | "3"
}
