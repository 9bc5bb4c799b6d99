/*
 * Shows a smoothed frame rate: each frame moves deltaTime 10% toward the latest frame time, then
 * prints its reciprocal.
 */
using UnityEngine;
using TMPro;




public class FPSHelper : MonoBehaviour
{

    public TextMeshProUGUI fpsText;
    public float deltaTime;



    void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;

        fpsText.text = string.Format("FPS {0}",fps);
    }

 
}
