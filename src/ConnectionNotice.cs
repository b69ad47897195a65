/*
 * Slides a notice up to y = 0 when shown and down toward y = -200 when Hidden, scaled to screen
 * height.
 */
using UnityEngine;

#pragma warning disable 0219
public class ConnectionNotice : MonoBehaviour
{
    public bool Hidden = false;
    public float Speed = 1;
    /// <summary>
    /// Ratio of screen height to 1080 so the slide covers the same share of screen on any
    /// resolution; on a 720 px screen it is about 0.667.
    /// </summary>
    private float resMod = 1f;


    private void Start()
    {
        resMod = Camera.main.pixelHeight / 1080f;
    }

    void Update()
    {        

        // Each frame moves by at most one step, so the final frame can overshoot -200 or 0
        // slightly; the two-argument Vector3 also sets z to 0.
        if (Hidden && transform.position.y > -200f)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y - (Speed * resMod * Time.deltaTime));
        }

        if (!Hidden && transform.position.y < 0)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y + (Speed * resMod * Time.deltaTime));
        }
    }
}
