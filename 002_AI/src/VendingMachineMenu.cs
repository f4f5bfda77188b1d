/*
 * Runs the vending machine window, where the player spends tokens for capsule rewards. Opening it
 * runs OnEnableRoutine, which blanks the token view, waits two frames, redraws it from TokenRecord
 * and unlocks the buttons. A token click goes through ProcessTokenButtonClicked and
 * TokenButtonPressed, which record the spend and start a single spend routine; the server's reply
 * lands in ProcessTokenReward, which closes the window and starts the capsule animation. That
 * animation hides the HUD, waits, shows the reward effect in front of a repositioned camera,
 * restores the HUD and opens CapsulePresentation, with
 * PlayerCharacter.localInstance.inVendingAnimation marking the span.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using EvviNex.TRoutines;
using TRoutine = EvviNex.TRoutines.TRoutine;

public class VendingMachineMenu : SingleWindow<VendingMachineMenu>
{
    /// <summary>
    /// Shows how many tokens exceed the six the view displays.
    /// </summary>
    [SerializeField] private TextMeshProUGUI additionalTokensLabel;
    [SerializeField] private TextMeshProUGUI buttonsLabelText, loadingLabelText;
    [SerializeField] private TokensView tokensView;

    public TokensView TokensView => tokensView;

    [SerializeField] private GameObject closeButton;
    [SerializeField] private GameObject closeWindowButton;
    public GameObject fxCapsuleRewards;
    /// <summary>
    /// Set on every press before the quantity check, so it holds the type last tried even when none
    /// of it was left.
    /// </summary>
    [System.NonSerialized] public TokenRecord.Type lastUsedCapsuleType;

    /// <summary>
    /// Each routine keeps its handle so it can be restarted or stopped from OnDisable,
    /// StopVendingMachineAnimation or OnNetworkError.
    /// </summary>
    private TRoutine refreshTokensTRoutine = TRoutine.Null;
    private TRoutine spendTokenTRoutine = TRoutine.Null;
    private TRoutine onEnableTRoutine = TRoutine.Null;
    private TRoutine waitOnVendingMachineAnimationTRoutine = TRoutine.Null;
    private TRoutine waitOnCapsuleRedeemedAnimationTRoutine = TRoutine.Null;
    /// <summary>
    /// Seconds TokenAnimationRoutine waits before spawning the reward effect.
    /// </summary>
    private float vendingAnimWaitTime = 6.5f;
    /// <summary>
    /// Reentry guard for ProcessTokenButtonClicked; it is back to 0 after every handled click.
    /// </summary>
    private int tokenButtonsClickedCount = 0;
    /// <summary>
    /// Held so StopVendingMachineAnimation can destroy an effect cut off mid-animation.
    /// </summary>
    private GameObject spawnedCapsuleFX;

    private int previousTokenCount = -1;
    private int currentTokenCount = -1;
    private TokenRecord.Type lastAttemptedTokenSpent;

    /// <summary>
    /// Token count the view shows; anything beyond it is summarized as "+n" in
    /// additionalTokensLabel.
    /// </summary>
    private const int tokensShown = 6;
    private const string hasTokensPromptString = "SELECT A TOKEN TO INSERT";
    private const string noTokensPromptString = "YOU HAVE NO TOKENS";
    private const string vendingMachineRechargingString = "Please wait until the vending machine recharges.";
    private const int maxBatteryCharges = 4;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Stored so OnDisable can stop it if the window closes during the two-frame wait.
        onEnableTRoutine = onEnableTRoutine.Restart(this, OnEnableRoutine());
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Stopping the enable routine early could leave the canvas non-interactable, so
        // interaction is restored and the token view redrawn for the next opening.
        onEnableTRoutine.Stop();
        EnableCanvasGroup(true);
        UpdateTokensView();
    }

    public void UE_VendingMachineTutorialComplete()
    {
    }

    public void UE_EnableTutorialViews(bool enabled)
    {
    }

    private IEnumerator OnEnableRoutine()
    {
        DisableAllButtons();

        // Two frames pass with all buttons blanked before anything is read from TokenRecord.
        yield return TRoutine.WaitFrames(2);

        UpdateVendingMachineMessageText();
        // Input stays locked while the view is rebuilt and is unlocked at the end of the routine.
        EnableCanvasGroup(false);
        UpdateTokensView();
        tokensView.gameObject.SetActive(true);
        ActivateTokenButtonsLabel(false);
        tokensView.ActivateButtonsPanel(false);

        // The player record request is not waited on; the buttons panel is shown right after it is
        // sent.
        u.Server.GetPlayerRecord(u.Server.RefreshPlayer);

        tokensView.ActivateButtonsPanel(true);
        ActivateTokenButtonsLabel(true);
        // The close button is activated here in every case, and the close-window button then
        // copies its state.
        closeButton?.SetActive(true);

        if (TokenRecord.CountAll() <= 0)
        {
            closeButton.SetActive(true);
        }

        closeWindowButton.SetActive(closeButton.activeSelf);
        EnableCanvasGroup(true);
    }

    public void EnableCanvasGroup(bool enabled)
    {
        // Only changes interactability; visibility is handled separately by
        // EnableCanvasGroupAlpha.
        CanvasGroup.interactable = enabled;
    }

    private void EnableCanvasGroupAlpha(bool enabled)
    {
        CanvasGroup.SetAlpha(enabled);
    }

    public void UpdateVendingMachineMessageText()
    {
        if (TokenRecord.CountAll() > 0)
        {
            SetButtonsLabelText(hasTokensPromptString);
        }
        else
        {
            SetButtonsLabelText(noTokensPromptString);
        }
    }

    private void ActivateTokenButtonsLabel(bool isActive)
    {
        loadingLabelText?.gameObject.SetActive(!isActive);
        buttonsLabelText?.gameObject.SetActive(isActive);
    }

    private void SetButtonsLabelText(string newMessage)
    {
        // Keeps the loading label visible exactly while the buttons label is inactive.
        loadingLabelText?.gameObject.SetActive(!buttonsLabelText.gameObject.activeSelf);
        buttonsLabelText?.SetText(newMessage);
    }

    private void CheckButtons()
    {
        if (TokenRecord.CountAll() > 0)
        {
            SetButtonsLabelText(hasTokensPromptString);
        }
        else
        {
            SetButtonsLabelText(noTokensPromptString);
        }

    }

    /// <summary>
    /// Can be negative; GetAdditionalTokensString shows only positive results, so 9 tokens give
    /// "+3" and 6 or fewer give an empty label.
    /// </summary>
    private int CalculateAdditionalTokens() => TokenRecord.CountAll() - tokensShown;

    private string GetAdditionalTokensString()
    {
        int additionalTokens = CalculateAdditionalTokens();
        if (additionalTokens > 0)
        {
            return "+" + additionalTokens;
        }

        return "";
    }

    private void DisableAllButtons()
    {
        // Zero counts blank every token button, and the extra-count label is cleared.
        tokensView?.UpdateTokenViewUIElements(TokenCounts.Zero);
        additionalTokensLabel?.SetText("");
    }

    private void UpdateTokensView()
    {
        // Always blanks first so stale counts never remain, then shows real counts only once
        // TokenRecord.all has been loaded.
        DisableAllButtons();

        if (TokenRecord.all != null)
        {
            tokensView.UpdateTokenViewUIElements(TokenRecord.TokenCounts);
            additionalTokensLabel?.SetText(GetAdditionalTokensString());
        }
        else
        {
            DisableAllButtons();
            tokensView.UpdateTokenViewUIElements(TokenCounts.Zero);
        }

        // Ends by setting the prompt to match whether any token is left.
        CheckButtons();
    }

    private void SetTokens(TokensResponse data)
    {
        DisableAllButtons();

        // The server reply replaces the static token list before the view is redrawn.
        TokenRecord.all = data.tokens;
        UpdateTokensView();
    }

    internal void Refresh()
    {
        // Sends the token request directly, unlike RefreshTokens, which wraps it in a restartable
        // routine.
        u.Server.GetPlayerTokens(SetTokens);
    }

    void RefreshTokens()
    {
        refreshTokensTRoutine = refreshTokensTRoutine.Restart(this, RefreshTokensRoutine());
    }

    IEnumerator RefreshTokensRoutine()
    {
        yield return u.Server.GetPlayerTokens(SetTokens);
    }

    IEnumerator DelayedCheckButtons()
    {
        // Leaves a "No more" warning on screen for 0.75 seconds before the normal prompt returns.
        yield return new WaitForSeconds(0.75f);
        CheckButtons();
    }

    private void TokenButtonPressed(TokenData currentTokenData)
    {
        Debug.Log("Token pressed: " + currentTokenData.Type);

        // Without loaded records nothing can be spent, so the no-tokens prompt is shown and input
        // unlocked again.
        if (TokenRecord.all == null)
        {
            SetButtonsLabelText(noTokensPromptString);
            EnableCanvasGroup(true);
            return;
        }

        lastUsedCapsuleType = currentTokenData.Type;

        TokenRecord tokenToUse = TokenRecord.GetTokenIfQuantityIsGreaterThanZero(currentTokenData.Type);
        if (tokenToUse == null)
        {
            string warningMessage = "No more - Tokens.";
            // The dash is replaced by the token's display name, so a TextName of X reads "No more
            // X Tokens."
            SetButtonsLabelText(warningMessage.Replace("-", currentTokenData.TextName));
            StartCoroutine(DelayedCheckButtons());
            EnableCanvasGroup(true);
            return;
        }

        // The spend is counted locally before the server is asked.
        TokenRecord.IncrementTokenTypeSpent(currentTokenData.Type);

        // Only one spend request runs at a time; a press while one is pending still counts the
        // spend and sends the animation RPC but posts nothing new.
        if (spendTokenTRoutine.IsNotPlaying)
        {
            previousTokenCount = TokenRecord.CountAll();
            spendTokenTRoutine = spendTokenTRoutine.Restart(this, SpendPlayerTokenRoutine(tokenToUse));
        }

        // Every client is told to play the token animation for the local player.
        PlayerCharacter.localInstance.photonView.RPC(nameof(PlayerCharacter.RpcDoTokenAnimation), Photon.Pun.RpcTarget.All);
    }

    IEnumerator SpendPlayerTokenRoutine(TokenRecord token)
    {
        yield return TRoutine.WaitFrames(1);

        var tokenType = token.token;

        u.Server.PostSpendPlayerTokens(token.token, ProcessTokenReward);

        // Stopping its own handle right after posting lets the next press start a new spend
        // without waiting for the server's reply.
        spendTokenTRoutine.Stop();
    }

    private void ProcessTokenReward(SpendTokensResponse response)
    {
        var records = response.yields;

        // RefreshTokens runs as the animation begins, so token counts reload while the capsule
        // plays; the window then closes and input is unlocked for its next opening.
        WaitOnVendingMachineAnimation(records, RefreshTokens);
        SingleMonoBehaviour<MobileInputCanvasController>.instance?.scaledCanvas?.SetActive(false);
        Pop();

        currentTokenCount = TokenRecord.CountAll();

        EnableCanvasGroup(true);
    }

    /// <summary>
    /// Called by button's events
    /// </summary>
    /// <param name="currentTokenData"></param>
    public void ProcessTokenButtonClicked(TokenData currentTokenData)
    {
        // Input is blocked on the first click; the counter resets once a press is handled, and a
        // "none" token resets it and returns.
        tokenButtonsClickedCount++;

        // The count is 1 for a normal click and is reset in both branches, so a click is skipped
        // only if it arrives while an earlier one is still inside TokenButtonPressed.
        if (tokenButtonsClickedCount < 2)
        {
            if (currentTokenData.Type == TokenRecord.Type.none)
            {
                tokenButtonsClickedCount = 0;
                return;
            }

            // Input stays locked until an early exit in TokenButtonPressed, ProcessTokenReward or
            // OnDisable unlocks it.
            EnableCanvasGroup(false);

            TokenButtonPressed(currentTokenData);
            tokenButtonsClickedCount = 0;
        }

    }

    public void MovePlayerToVendingMachine()
    {
        if (InventoryManager.IsGoingToVendingMachine)
        {
            // Clearing the flag first makes each request move the player only once; the window
            // opens after the player is in place.
            InventoryManager.IsGoingToVendingMachine = false;

            PlayerCharacter.localInstance.MovePlayerInFrontOfVendingMachine(() =>
            {
                SingleWindow<VendingMachineMenu>.instance?.Push();
                ;
            });
        }
    }

    public void StopVendingMachineAnimation()
    {
        // Both animation routines are stopped first; effect, camera, input canvas, HUD and
        // notifications are restored only if the animation was running, while the flag is cleared
        // in every case.
        waitOnVendingMachineAnimationTRoutine.Stop();
        waitOnCapsuleRedeemedAnimationTRoutine.Stop();
        if (PlayerCharacter.localInstance.inVendingAnimation)
        {
            if (spawnedCapsuleFX != null)
            {
                Destroy(spawnedCapsuleFX);
                spawnedCapsuleFX = null;
            }
            SingleMonoBehaviour<CameraManager>.instance?.SetFreeCamera(false);
            SingleMonoBehaviour<MobileInputCanvasController>.instance?.scaledCanvas?.SetActive(true);
            HUDBehaviour<HUDBase>.instance?.SetVisible(true);
            SingleMonoBehaviour<NotificationManager>.instance?.ToggleNotifications(true);
        }
        PlayerCharacter.localInstance.inVendingAnimation = false;
    }
    
    public void WaitOnVendingMachineAnimation(SpendTokenRecord[] rewardRecords, System.Action action)
    {
        waitOnVendingMachineAnimationTRoutine = waitOnVendingMachineAnimationTRoutine.Restart(TokenAnimationRoutine(rewardRecords, action));
    }
    
    IEnumerator TokenAnimationRoutine(SpendTokenRecord[] rewardRecords, System.Action action)
    {
        // Marks the animation as running until the explosion routine or
        // StopVendingMachineAnimation clears it.
        PlayerCharacter.localInstance.inVendingAnimation = true;

        action?.Invoke();
        HUDBehaviour<HUDBase>.instance?.SetVisible(false);
        SingleMonoBehaviour<NotificationManager>.instance?.ToggleNotifications(false);

        // The capsule color comes from the token view and is written to the shared material, so
        // every renderer using that material changes color too.
        var capsuleColor = TokensView.instance.UpdateTokenCapsuleMaterialColor();
        PlayerCharacter.localInstance.Capsule.sharedMaterial.SetColor(MaterialProp.Color, capsuleColor);

        // Waits vendingAnimWaitTime, 6.5 seconds, before showing the reward effect.
        yield return TRoutine.WaitSeconds(vendingAnimWaitTime);
        yield return WaitOnCapsuleExplosionAnimationRoutine(rewardRecords, capsuleColor);
    }

    IEnumerator WaitOnCapsuleExplosionAnimationRoutine(SpendTokenRecord[] rewardRecords, Color capsuleColor)
    {
        // these multiple lines of hacking to spawn fx_capsule_rewards in front of the camera needs to be cleaned up.
        //   i couldn't parent, couldn't rotate... had to parent after all this setup.

        SingleMonoBehaviour<CameraManager>.instance.SetFreeCamera(true);
        Transform newCameraTransform = SingleMonoBehaviour<CameraManager>.instance.targetCameraTransform;
        // The camera is placed at (0, 0, 1500) looking along +x, and the effect spawns 1.5 units
        // ahead and 0.15 below in camera space, turned 70 degrees about the up axis.
        newCameraTransform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
        newCameraTransform.position = new Vector3(0, 0, 1500);
        var spawnPosition = newCameraTransform.TransformPoint(0, -0.15f, 1.5f);
                                
        GameObject newFX = Instantiate(SingleWindow<VendingMachineMenu>.instance.fxCapsuleRewards, spawnPosition, newCameraTransform.rotation * Quaternion.AngleAxis(70, Vector3.up));
        spawnedCapsuleFX = newFX;
        Renderer capsuleRenderer = newFX.transform.GetComponentInChildren<Renderer>();
        capsuleRenderer.sharedMaterial.SetColor(MaterialProp.Color, capsuleColor);
        capsuleRenderer.gameObject.SetActive(true);

        newFX.GetComponent<Animator>().SetTrigger("capsuleEnter");
        // The effect prefab must contain the child path CR_ZERO/CR_ROOT/EnterFX, since Find's
        // result is used directly.
        newFX.transform.Find("CR_ZERO/CR_ROOT/EnterFX").gameObject.SetActive(true);
        
        // portal clip is 50 frames long... but stays open for a long time.
        yield return TRoutine.WaitSeconds(4f);

        // After four seconds the effect is removed and camera, input canvas, HUD and notifications
        // are restored before the rewards window opens.
        Destroy(newFX);
        spawnedCapsuleFX = null;
        SingleMonoBehaviour<CameraManager>.instance.SetFreeCamera(false);
        PlayerCharacter.localInstance.inVendingAnimation = false;
        SingleMonoBehaviour<MobileInputCanvasController>.instance?.scaledCanvas?.SetActive(true);
        HUDBehaviour<HUDBase>.instance?.SetVisible(true);
        SingleMonoBehaviour<NotificationManager>.instance?.ToggleNotifications(true);

        // Rewards are presented only when a CapsulePresentation window exists.
        if (SingleWindow<CapsulePresentation>.instance)
        {
            SingleWindow<CapsulePresentation>.instance.Push(false);
            SingleWindow<CapsulePresentation>.instance.PopulatePresentation(rewardRecords);
        }
    }

    
    /// <summary>
    /// Called by the CloseVendingMachineButton events
    /// </summary>
    public void UE_CloseVendingMachine()
    {
        // Closing is ignored while the vending animation runs.
        if (PlayerCharacter.isInVendingAnimation)
        {
            return;
        }
        Pop();
    }

    public override void Pop()
    {
        base.Pop();
    }

    public override void OnNetworkError()
    {
        // A network error cancels a pending spend and any running animation, restoring the HUD,
        // before the base handling runs.
        spendTokenTRoutine.Stop();
        StopVendingMachineAnimation();
        base.OnNetworkError();
    }

}
