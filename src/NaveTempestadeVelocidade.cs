using UnityEngine;

/*
NaveTempestadeVelocidade

Controla o multiplicador de velocidade da nave com base em zonas de tempestade.

A nave continua a receber input normalmente.
A deslocação final é ajustada por este multiplicador.

Exemplo:
- input do jogador = 1.0
- velocidade normal = 25
- velocidade dentro da tempestade = 10

Então:
1.0 * 25 * 0.4 = 10

Várias tempestades contam em conjunto: basta estar numa para o multiplicador se aplicar.
*/

public class NaveTempestadeVelocidade : MonoBehaviour
{
    [Header("Multiplicadores")]
    [Range(0.01f, 1f)]
    public float multiplicadorDentroTempestade = 0.25f;

    private int zonasAtivas = 0;

    public float MultiplicadorAtual
    {
        get
        {
            if (zonasAtivas <= 0)
                return 1f;

            return multiplicadorDentroTempestade;
        }
    }

    public void EntrarZonaTempestade()
    {
        zonasAtivas++;
        Debug.Log("[NaveTempestadeVelocidade] Entrou na tempestade. Zonas ativas = " + zonasAtivas);
    }

    public void SairZonaTempestade()
    {
        zonasAtivas = Mathf.Max(0, zonasAtivas - 1);
        Debug.Log("[NaveTempestadeVelocidade] Saiu da tempestade. Zonas ativas = " + zonasAtivas);
    }
}
