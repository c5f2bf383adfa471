/*
 * Fades the renderer's material from opaque to transparent once AlphaFade is called, losing
 * fadeSpeed alpha per second, so speed 2 takes about half a second. Re-enabling the object makes
 * it opaque again and cancels a running fade.
 */
using UnityEngine;

public class fadeAlpha : MonoBehaviour
{
    [Range(0.1f, 4f)]
    public float fadeSpeed = 1f;

    Material m_Material;
    Color m_Color;
    float alpha;
    bool startFade;

    void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so the fade leaves
        // other objects sharing the material unchanged.
        m_Material = GetComponent<Renderer>().material;
        m_Color = m_Material.color;
    }

    void OnEnable()
    {
        startFade = false;
        m_Material.color = new Color(m_Color.r, m_Color.g, m_Color.b, 1);
    }

    public void AlphaFade()
    {

        // Restores the color taken in Awake, its alpha included, until the next Update starts the
        // fade from 1.
        m_Material.color = m_Color;
        alpha = 1;
        startFade = true;
    }

    void Update()
    {
        if (startFade)
        {
            alpha -= fadeSpeed * Time.deltaTime;
            m_Material.color = new Color(m_Color.r, m_Color.g, m_Color.b, alpha);
            if (alpha <= 0)
            {
                startFade = false;
            }
        }
    }
}
