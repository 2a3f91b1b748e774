/*
 * Fills one result card: an "id - name" title, the end date, and the winner nicknames, coloured
 * and marked "(Ganhou!)" when the logged-in user is among them. It also shows the item's list
 * message and sets up a button that passes the prize id to onClick only when the item allows
 * opening results.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultadoPremioCardUI : MonoBehaviour
{
    [Header("Refs UI")]
    public TMP_Text txtNomePremio;
    public TMP_Text txtDataFim;
    public TMP_Text txtVencedores;
    public TMP_Text txtMensagem;
    public Button btnAbrir;

    [Header("Cores")]
    public Color corNormal = Color.white;
    public Color corMeuUser = Color.green;

    private int idPremio;

    public void Setup(ResultadoPremioListaItem item, int idUtilizadorLogado, Action<int> onClick)
    {
        if (item == null)
            return;

        // Kept in a field so the click closure reports this item's id.
        idPremio = item.id_premio;

        if (txtNomePremio != null)
            txtNomePremio.text = $"{item.id_premio} - {item.nome_premio}";

        if (txtDataFim != null)
            txtDataFim.text = "Terminou a: " + item.data_termino;

        // Vencedores (e se o utilizador logado foi um deles)
        List<string> nicks = new List<string>();
        bool ganhei = false;

        if (item.vencedores != null)
        {
            foreach (ResultadoLinhaApi v in item.vencedores)
            {
                if (v == null)
                    continue;

                nicks.Add(v.nickname);

                // An id of 0 or below never matches, so nobody is highlighted when no user id is
                // known.
                if (idUtilizadorLogado > 0 && v.id_usuario == idUtilizadorLogado)
                    ganhei = true;
            }
        }

        if (txtVencedores != null)
        {
            txtVencedores.text = nicks.Count > 0
                ? "Vencedores: " + string.Join(", ", nicks)
                : "Sem vencedores";

            if (ganhei)
                txtVencedores.text += " (Ganhou!)";

            txtVencedores.color = ganhei ? corMeuUser : corNormal;
        }

        if (txtMensagem != null)
            txtMensagem.text = item.mensagem_lista ?? "";

        // O botão pode ser a raiz do prefab
        if (btnAbrir == null)
            btnAbrir = GetComponent<Button>();

        if (btnAbrir != null)
        {
            // Listeners are cleared first so a reused card does not call onClick twice; when
            // opening is not allowed the button is disabled and gets no listener.
            btnAbrir.onClick.RemoveAllListeners();
            btnAbrir.interactable = item.PodeAbrirResultados2();

            if (item.PodeAbrirResultados2())
                btnAbrir.onClick.AddListener(() => onClick?.Invoke(idPremio));
        }
    }
}
