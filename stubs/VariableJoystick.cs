// Stands in for VariableJoystick from the asset-store Joystick Pack: only the two axes NaveSphereController
// reads. The host sets them (default 0); there is no on-screen stick here.
using UnityEngine;

public class VariableJoystick : MonoBehaviour
{
    public float Horizontal;
    public float Vertical;
}
