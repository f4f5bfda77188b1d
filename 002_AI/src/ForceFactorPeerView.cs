/*
 * Runs the window that shows another player's Force Factor profile. Show pushes the window if it
 * is closed, starts three lookups keyed by ugid and stores an optional callback that the next Pop
 * runs once. The responses fill separate parts of the window: level and category XP text; the
 * three ForceFactorCategory panels, followed by a full layout rebuild; and the name plus a male or
 * female avatar. Each frame, Update tints a graphic by scroll offset and, once XP data is stored,
 * grows four fill bars from zero toward their ratios. Push resets the bars and clears the XP data,
 * so each opening animates again.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles logic for requesting and displaying peer player force factor data.
/// </summary>
public class ForceFactorPeerView : SingleWindow<ForceFactorPeerView>
{
    [System.Serializable]
    private class Dynamics
    {
        /// <summary>
        /// Animator trigger name set on the avatar after it is updated.
        /// </summary>
        [SerializeField] internal string entryAnimation;

        [SerializeField] internal Gradient colorOverScrollFade;
        /// <summary>
        /// Scroll distance over which the tint moves from one end of the gradient to the other; at
        /// 0 the gradient is always evaluated at 1.
        /// </summary>
        [SerializeField] internal float scrollColorThreshold;
        [SerializeField] internal float scrollPosition;

        internal Animator animator;
        /// <summary>
        /// Fraction of the full fill gained per second; a rate of 2 fills the bars in half a
        /// second.
        /// </summary>
        [SerializeField] internal float spinUpRate;
        internal float spinUpScale;
        /// <summary>
        /// Set by ResetCategorySpinUp and UE_AnimateSpinUp, and cleared once spinUpScale reaches 1.
        /// </summary>
        internal bool allowAnimateSpinUp;
    }
        
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal ForceFactorCategory playCategory;
        [SerializeField] internal ForceFactorCategory buildCategory;
        [SerializeField] internal ForceFactorCategory citizenCategory;
            
        [SerializeField] internal TextMeshProUGUI playerNameText;
        [SerializeField] internal TextMeshProUGUI levelText;
        [SerializeField] internal TextMeshProUGUI levelProgressText;

        [SerializeField] internal Image levelPercentage;
        [SerializeField] internal Image playXpPercentage;
        [SerializeField] internal TextMeshProUGUI playXpPercentageText;
        [SerializeField] internal Image buildXpPercentage;
        [SerializeField] internal TextMeshProUGUI buildXpPercentageText;
        [SerializeField] internal Image citizenXpPercentage;
        [SerializeField] internal TextMeshProUGUI citizenXpPercentageText;

        [SerializeField] internal ScrollRect scrollRect;
        [SerializeField] internal Graphic graphic;
        [SerializeField] internal GameObject proxyContainer;
        [SerializeField] internal PlayerAvatar playerAvatarFemale;
        [SerializeField] internal PlayerAvatar playerAvatar;
        [SerializeField] internal Shader avatarShader;
    }

    [SerializeField] private Dynamics _dynamics;
    [SerializeField] private Components _components;
    
    /// <summary>
    /// Callback from Show, run and then dropped on the next Pop.
    /// </summary>
    private Action _closeAction;
    
    /// <summary>
    /// Null until PopulateXp runs. UpdateSpinUpCategories returns early while it is null, so the
    /// bars stay at zero until XP data arrives.
    /// </summary>
    private PlayerForceFactorResponse _playerForceFactorResponse;

    public void UE_CloseFilterLists()
    {
        _components.playCategory.HideFilterList();
        _components.buildCategory.HideFilterList();
        _components.citizenCategory.HideFilterList();
    }

    public void UE_AnimateSpinUp()
    {
        // Resumes growth from the current spinUpScale. If that is already 1, one more frame sets
        // the bars to their full ratios and stops again.
        _dynamics.allowAnimateSpinUp = true;
    }

    private void Update()
    {
        UpdateScrollEffects();
        UpdateSpinUpCategories();
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        // Clearing the old response keeps the bars at zero until this opening's XP data is stored.
        _playerForceFactorResponse = null;
        ResetCategorySpinUp();
        UE_CloseFilterLists();
        // Reactivated here because OnNetworkError hides it.
        _components.proxyContainer.SetActive(true);
    }
    
    public override void Pop()
    {
        base.Pop();
        if (_closeAction != null)
        {
            _closeAction();
            // Cleared after the call so the same callback does not run on a later Pop.
            _closeAction = null;
        }
    }

    public override void OnNetworkError()
    {
        base.OnNetworkError();
        _components.proxyContainer.SetActive(false);
    }

    private void GetPlayerForceFactor(int ugid)
    {
        u.Server.Send($"player/{ugid}/forcefactor", delegate (PlayerForceFactorResponse data)
            {
                PopulateXp(data);
            }, delegate (ErrorMap errorMap)
            {
            }, false);
    }
    
    private void GetMetrics(int ugid)
    {
        u.Server.Send($"player/{ugid}/metrics", delegate (PlayerMetricsResponse data)
            {
                PopulateMetrics(data);
            }, delegate (ErrorMap errorMap)
            {
            }, false);
    }
    
    private void GetPlayer(int ugid)
    {
        u.Server.Send($"player/{ugid}", delegate (PlayerResponse data)
            {
                PopulatePlayer(data);
            }, delegate (ErrorMap errorMap)
            {
            }, false);
    }

    [Button(ButtonSizes.Large)]
    internal void Show(int ugid, Action closeAction = null)
    {
        // Calling Show while the window is open skips Push, so the bars and filter lists are not
        // reset; only the data is requested again.
        if (!IsOpen)
        {
            Push();
        }
        GetPlayerForceFactor(ugid);
        GetMetrics(ugid);
        GetPlayer(ugid);
        // A second Show before Pop replaces the stored callback rather than adding to it.
        _closeAction = closeAction;
    }

    private void PopulateXp(PlayerForceFactorResponse playerForceFactorResponse)
    {
        _playerForceFactorResponse = playerForceFactorResponse;
        // Each ratio is multiplied by 100 and rounded, so 0.456 becomes 46%.
        _components.buildXpPercentageText.text = Mathf.RoundToInt(playerForceFactorResponse.player.buildTotalXPRatio * 100).ToString() + "%";
        _components.citizenXpPercentageText.text = Mathf.RoundToInt(playerForceFactorResponse.player.citizenTotalXPRatio * 100).ToString() + "%";
        _components.playXpPercentageText.text = Mathf.RoundToInt(playerForceFactorResponse.player.playTotalXPRatio * 100).ToString() + "%";
        _components.levelText.text = "Level " + playerForceFactorResponse.player.level.ToString();
        // A target_xp of 0 shows the max-level text; otherwise the text reads like 350/1000 XP.
        _components.levelProgressText.text = playerForceFactorResponse.player.target_xp == 0 ? "MAX LEVEL ACHIEVED!" : $"{playerForceFactorResponse.player.progressedXP}/{playerForceFactorResponse.player.target_xp} XP";
    }

    /// <summary>
    /// Rebuilds this rect, then each child subtree, then this rect again, so the final pass at each
    /// level uses the children's rebuilt sizes.
    /// </summary>
    private void CorrectLayoutRecursive(RectTransform parentRectTransform)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRectTransform);
        for (int i = 0; i < parentRectTransform.childCount; i++)
        {
            if (parentRectTransform.GetChild(i) is RectTransform childTransform)
            {
                CorrectLayoutRecursive(childTransform);
            }
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRectTransform);
    }

    
    private void PopulateMetrics(PlayerMetricsResponse playerMetricsResponse)
    {
        _components.playCategory.Populate(playerMetricsResponse.metrics);
        _components.buildCategory.Populate(playerMetricsResponse.metrics);
        _components.citizenCategory.Populate(playerMetricsResponse.metrics);
        // The rows were just created under the columns, so the whole window's layout is rebuilt in
        // one go.
        CorrectLayoutRecursive((RectTransform)transform);
    }

    private void PopulatePlayer(PlayerResponse playerResponse)
    {
        _components.playerNameText.text = playerResponse.player.name;

        // Only the first character's appearance is used.
        byte[] avatarData = AvatarOutfitData.PackData(playerResponse.characters[0].appearance);
        // The first packed byte picks the avatar: 1 shows playerAvatar, and any other value shows
        // playerAvatarFemale.
        bool isMale = avatarData[0] == 1;
        _components.playerAvatar.gameObject.SetActive(isMale);
        _components.playerAvatarFemale.gameObject.SetActive(!isMale);

        PlayerAvatar playerAvatar = isMale ? _components.playerAvatar : _components.playerAvatarFemale;
        playerAvatar.UpdateAvatar(playerResponse.player.ugid, avatarData, string.Empty, false);
        // Shaders are replaced on the renderers of both avatars, not only the one shown.
        CorrectAvatarMaterialShaders();
        // The animator is looked up again on each response, because the visible avatar can change
        // between players.
        _dynamics.animator = playerAvatar.GetComponentInChildren<Animator>();
        _dynamics.animator.SetTrigger(_dynamics.entryAnimation);
    }

    private void UpdateScrollEffects()
    {
        // Distance scrolled from the top, in content units. verticalNormalizedPosition is 1 at the
        // top, so content 2000 high at 0.75 gives 500.
        float scrollPosition = _components.scrollRect.content.sizeDelta.y * (1 - _components.scrollRect.verticalNormalizedPosition);
        _dynamics.scrollPosition = scrollPosition;
        // With a threshold of 250 and 500 scrolled, the amount is 2, clamped to 1 and then
        // inverted to 0. At the top, the gradient is evaluated at 1.
        float coloringAmount = scrollPosition == 0 || _dynamics.scrollColorThreshold == 0 ? 0 : scrollPosition / _dynamics.scrollColorThreshold;
        coloringAmount = Mathf.Min(coloringAmount, 1);
        coloringAmount = 1 - coloringAmount;
        _components.graphic.color = _dynamics.colorOverScrollFade.Evaluate(coloringAmount);
    }

    private void CorrectAvatarMaterialShaders()
    {
        List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
        SkinnedMeshRenderer[] search = _components.playerAvatar.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(search);
        search = _components.playerAvatarFemale.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(search);
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
        {
            // Renderer.material creates a per-renderer material instance, so the shader change
            // does not touch the shared material.
            skinnedMeshRenderer.material.shader = _components.avatarShader;
        }
    }

    private void UpdateSpinUpCategories()
    {
        if (_playerForceFactorResponse == null)
        {
            return;
        }
        
        if (_dynamics.allowAnimateSpinUp)
        {
            _dynamics.spinUpScale += Time.deltaTime * _dynamics.spinUpRate;
            // Clamped so the check below ends the growth exactly at 1.
            _dynamics.spinUpScale = Mathf.Clamp(_dynamics.spinUpScale, 0, 1);
            _dynamics.allowAnimateSpinUp = _dynamics.spinUpScale != 1;

            _components.buildXpPercentage.fillAmount = _playerForceFactorResponse.player.buildTotalXPRatio * _dynamics.spinUpScale;
            _components.citizenXpPercentage.fillAmount = _playerForceFactorResponse.player.citizenTotalXPRatio * _dynamics.spinUpScale;
            _components.playXpPercentage.fillAmount = _playerForceFactorResponse.player.playTotalXPRatio * _dynamics.spinUpScale;
            // Each bar fills to its ratio times spinUpScale, so all four reach their targets on
            // the same frame.
            _components.levelPercentage.fillAmount = _playerForceFactorResponse.player.targetRatio * _dynamics.spinUpScale;
        }
    }

    private void ResetCategorySpinUp()
    {
        _components.buildXpPercentage.fillAmount = 0;
        _components.citizenXpPercentage.fillAmount = 0;
        _components.playXpPercentage.fillAmount = 0;
        _components.levelPercentage.fillAmount = 0;

        _dynamics.spinUpScale = 0;
        // Growth is armed right away, but the bars still wait until _playerForceFactorResponse is
        // set.
        _dynamics.allowAnimateSpinUp = true;
    }
}
