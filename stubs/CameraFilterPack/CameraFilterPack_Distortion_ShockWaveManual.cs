// Stand-in for Camera Filter Pack's manual shock wave (global namespace): holds the values the scripts set.
using UnityEngine;

public class CameraFilterPack_Distortion_ShockWaveManual : MonoBehaviour
{
    public float PosX = 0.5f;
    public float PosY = 0.5f;
    public float Value = 0.5f;
}
