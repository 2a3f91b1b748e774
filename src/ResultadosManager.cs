/*
 * Loads MainMenuScene alone, replacing the open scenes, when VoltarAoMenu is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResultadosManager : MonoBehaviour
{
    public void VoltarAoMenu()
    {
        SceneManager.LoadScene("MainMenuScene", LoadSceneMode.Single);
    }
}
