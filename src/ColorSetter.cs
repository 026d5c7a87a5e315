/*
 * Tints a configured set of UI texts, images, particle systems and sprite renderers with the
 * selected wisp color from EzDataManager, keeping each target's own alpha. It re-applies the color
 * when enabled, started or spawned from the pool. While active it listens to GameManager's
 * OnSelectWisp event, so a new selection recolors it at once. Disabling or despawning removes the
 * listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuickEngine.Common;
using Ez.Pooly;

public class ColorSetter : MonoBehaviour
{
    #region Public properties
    public List<Text> targetTexts;
    public List<Image> targetImages;
    public List<ParticleSystem> targetParticleSystems;
    public List<SpriteRenderer> targetSpriteRenderers;
    #endregion Public properties

    #region Private properties
    private Color TargetColor;
    private List<ParticleSystem> tempParticleSystemList;
    private ParticleSystem.MainModule tempParticleSystemMainModule;
    #endregion Private properties
	
    #region MonoBehaviour
    /// <summary>
    /// OnEnable runs before Start, so on first activation the color is applied twice; later
    /// re-enables go through OnEnable only.
    /// </summary>
    void Start()
    {
        UpdateColor();
    }

    void OnEnable()
    {
        RegisterToGameManager();
        UpdateColor();
    }

    void OnDisable()
    {
        UnregisterFromGameManager();
    }
    #endregion MonoBehaviour

    #region Pooly events
    private void OnSpawned()
    {
        RegisterToGameManager();
        UpdateColor();
    }

    private void OnDespawned()
    {
        UnregisterFromGameManager();
    }
    #endregion

    #region GameManager register
    private void RegisterToGameManager()
    {
        Singleton<GameManager>.Instance.OnSelectWisp.AddListener(UpdateColor);
    }

    private void UnregisterFromGameManager()
    {
        // Removal is skipped when the GameManager singleton reports null, so the disable path does
        // not dereference a missing instance.
        if (Singleton<GameManager>.Instance == null) {
            return;
        }
        Singleton<GameManager>.Instance.OnSelectWisp.RemoveListener(UpdateColor);
    }
    #endregion
	
    #region Update color
    public void UpdateColor()
    {
        TargetColor = Ez.DataManager.EzDataManager.Instance.SelectedWispColor;

        UpdateColorTexts();
        UpdateColorImages();
        UpdateColorParticleSystems();
        UpdateColorSpriteRenderers();
    }

    private void UpdateColorTexts()
    {
        if (targetTexts == null || targetTexts.Count == 0)
        {
            return;
        }

        for (int i = 0; i < targetTexts.Count; i++)
        {
            if (targetTexts[i] == null) {
                continue;
            }

            // Only RGB comes from the selected color. For example, a text with alpha 0.5 and a
            // selected color of (1, 0, 0, 1) becomes (1, 0, 0, 0.5), so fades set elsewhere are
            // kept.
            targetTexts[i].color = new Color(TargetColor.r, TargetColor.g, TargetColor.b, targetTexts[i].color.a);
        }
    }
	
    private void UpdateColorImages()
    {
        if (targetImages == null || targetImages.Count == 0)
        {
            return;
        }

        for (int i = 0; i < targetImages.Count; i++)
        {
            if (targetImages[i] == null) {
                continue;
            }

            targetImages[i].color = new Color(TargetColor.r, TargetColor.g, TargetColor.b, targetImages[i].color.a);
        }
    }
	
    private void UpdateColorParticleSystems ()
    {
        if (targetParticleSystems == null || targetParticleSystems.Count == 0)
        {
            return;
        }

        // The scratch list is created on first use and then reused across calls.
        if (tempParticleSystemList == null)
        {
            tempParticleSystemList = new List<ParticleSystem>();
        }

        for (int i = 0; i < targetParticleSystems.Count; i++)
        {
            if (targetParticleSystems[i] == null)
            {
                continue;
            }

            tempParticleSystemList.Clear();
            // Each listed entry stands for its hierarchy, because GetComponentsInChildren also
            // returns particle systems on its children, so those are tinted too.
            tempParticleSystemList.AddRange(targetParticleSystems[i].GetComponentsInChildren<ParticleSystem>());

            for (int j = 0; j < tempParticleSystemList.Count; j++)
            {
                // MainModule is a struct, but its setters write through to the particle system, so
                // assigning startColor on this copy changes the system itself.
                tempParticleSystemMainModule = tempParticleSystemList[j].main;
                tempParticleSystemMainModule.startColor = new Color(TargetColor.r, TargetColor.g, TargetColor.b, tempParticleSystemMainModule.startColor.color.a); 
            }
        }
        // Clearing after the loop leaves the reused list holding no references to particle systems
        // between calls.
        tempParticleSystemList.Clear();
    }
	
    private void UpdateColorSpriteRenderers()
    {
        if (targetSpriteRenderers == null || targetSpriteRenderers.Count == 0)
        {
            return;
        }

        for (int i = 0; i < targetSpriteRenderers.Count; i++)
        {
            if (targetSpriteRenderers[i] == null) {
                continue;
            }

            targetSpriteRenderers[i].color = new Color(TargetColor.r, TargetColor.g, TargetColor.b, targetSpriteRenderers[i].color.a);
        }
    }
    #endregion Update color
}
