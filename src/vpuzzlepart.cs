/*
 * Once AtPlace is set, eases this overlay's _Color toward transparent white each frame at rate
 * deltaTime × 2 and turns on the assigned Particle object.
 */
using UnityEngine;

public class vpuzzlepart : MonoBehaviour
{
    public bool AtPlace;
    public GameObject Particle;

    // Update is called once per frame
    void Update () 
    {
        if (AtPlace)
            SetOverlayOpacity(0f);	
	}

    void SetOverlayOpacity(float opacity)
    {
        var c = GetComponent<MeshRenderer>().material.GetColor("_Color");
      
        GetComponent<MeshRenderer>().material.SetColor("_Color", Color.Lerp(c, new Color(1f, 1f, 1f, opacity), Time.deltaTime * 2f));

        if (AtPlace && Particle != null)
        {
            Particle.SetActive(true);
        }
    }
}
