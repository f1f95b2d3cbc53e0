using System.Collections;
using UnityEngine;

namespace DranoVel
{
    /// <summary>
    /// A copy of the landed stair that grows while it fades out, then deactivates itself for reuse.
    /// </summary>
    public class FadingStairController : MonoBehaviour
    {
        private Renderer render;

        public void FadingGround(float scaleUpFactor)
        {
            if (render == null)
            {
                render = GetComponent<Renderer>();
            }

            StartCoroutine(Fading(scaleUpFactor));
        }

        private IEnumerator Fading(float scaleUpFactor)
        {
            Vector3 startScale = transform.localScale;
            Vector3 endScale = startScale * scaleUpFactor;

            Color startColor = render.material.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0);

            float fadingTime = GameManager.Instance.StairFadingTime;
            float t = 0;
            while (t < fadingTime)
            {
                t += Time.deltaTime;
                float factor = t / fadingTime;
                transform.localScale = Vector3.Lerp(startScale, endScale, factor);
                render.material.color = Color.Lerp(startColor, endColor, factor);

                yield return null;
            }

            // Scale and colour come back so the next reuse starts from the stair's own look.
            transform.localScale = startScale;
            render.material.color = startColor;
            gameObject.SetActive(false);
        }
    }
}
