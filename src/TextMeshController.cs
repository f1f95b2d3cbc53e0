/*
 * Shows a floating "+N" score label. SetScoreAndMoveUp caches the TextMesh and Renderer on first
 * use, sets the text, and starts MovingUp. MovingUp raises the object 5 units while fading its
 * material alpha to zero, then restores the colour and deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class TextMeshController : MonoBehaviour
{
    private TextMesh textMesh;
    private Renderer render;

    public void SetScoreAndMoveUp(int bonusScore, float movingUpSpeed)
    {
        if (textMesh == null)
        {
            textMesh = GetComponent<TextMesh>();
        }
        if (render == null)
        {
            render = GetComponent<Renderer>();
        }

        textMesh.text = "+" + bonusScore.ToString();
        StartCoroutine(MovingUp(movingUpSpeed));
    }

    private IEnumerator MovingUp(float speed)
    {
        Vector3 startPos = this.transform.position;
        Vector3 endPos = startPos + Vector3.up * 5f;

        Color startColor = render.material.color;
        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0);
        
        // The rise is always 5 units, so at speed 10 it lasts 0.5 s.
        float movingTime = Vector3.Distance(startPos, endPos) / speed;
        float t = 0;
        while (t < movingTime)
        {
            t += Time.deltaTime;
            float factor = t / movingTime;
            this.transform.position = Vector3.Lerp(startPos, endPos, factor);
            render.material.color = Color.Lerp(startColor, endColor, factor);

            yield return null;
        }

        // The original alpha is restored before hiding, so the next call fades from fully visible
        // again.
        render.material.color = startColor;
        this.gameObject.SetActive(false);
    }
}
