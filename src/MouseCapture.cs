/*
 * Switches the cursor between locked and hidden, and free and visible. Start picks the first state
 * from capturarNoStart, then Escape frees the cursor and a right click locks it again.
 */
using UnityEngine;

public class MouseCapture : MonoBehaviour
{
    [Header("Começar com mouse capturado?")]
    public bool capturarNoStart = true;

    void Start()
    {
        if (capturarNoStart)
        {
            CapturarMouse();
        }
        else
        {
            LibertarMouse();
        }
    }

    void Update()
    {
        // ESC liberta o mouse
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LibertarMouse();
        }

        // Clique direito volta a capturar
        if (Input.GetMouseButtonDown(1))
        {
            CapturarMouse();
        }
    }

    public void CapturarMouse()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void LibertarMouse()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
