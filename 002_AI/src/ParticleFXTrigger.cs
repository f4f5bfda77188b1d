/*
 * Shows a particle effect object on demand and hides it again after a cooldown, ignoring new
 * triggers while it is already showing.
 */
using UnityEngine;

public class ParticleFXTrigger : MonoBehaviour {
    
    [SerializeField] private ParticleSystem particleFX;
    /// <summary>
    /// A negative cooldown keeps the effect showing until ToggleFX(false) is called.
    /// </summary>
    [SerializeField] private float cooldown = 0.75f;

    public bool IsOn => this.particleFX.gameObject.activeSelf;

    public void ToggleFX(bool isOn) {
        if (isOn) TriggerFX();
        else EndFX();
    }
    
    public void TriggerFX() {
        // No FX.. do nothing
        if (this.particleFX == null) return;
        var fxGO = this.particleFX.gameObject;
        
        // FX is already playing, ignore this trigger.
        if (fxGO.activeSelf) return;
        
        fxGO.SetActive(true);
        if(this.cooldown >= 0)
            Invoke(nameof(EndFX), cooldown);
    }

    private void EndFX() { this.particleFX.gameObject.SetActive(false); }

    /// <summary>
    /// Enabling the component starts with the effect hidden, if one is assigned.
    /// </summary>
    private void OnEnable() {
        if(particleFX)
            this.EndFX();
    }
}
