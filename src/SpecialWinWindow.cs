/*
 * Plays the big-win celebration over the game's WinBox. Init stores the win data and tier, puts a
 * copy of WinBox under this window and hides the original, so Init must come before Open. Once the
 * window has opened, CoSpecialWin moves the copy down, shows a tier title and tier-scaled
 * particles, swaps the box background and counts the coins up, then offers collect; Skip jumps to
 * that end state. Closing stops the animation, flies coins from collect and later stops the kept
 * looping particles; Closed brings back the original WinBox and destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SpecialWinWindow : GenericWindow
{
    /// <summary>
    /// Set in the constructor, so it refers to the most recently constructed window.
    /// </summary>
    public static SpecialWinWindow instance;
    public GameObject collectButton;
    public GameObject skipButton;
    private WinEffectTitle winEffectTitle;
    private Coroutine coRoutine;
    /// <summary>
    /// -1 means no win is pending: OnOpened starts the celebration only when Init has set a tier of
    /// zero or more, and OnClosed resets it to -1.
    /// </summary>
    private int tier = -1;
    private SlotMachineInstructions.TotalWinData totalWinData;
    private WinBox winBoxCopy;
    private Vector3 bottomThirdPosition;
    private Vector3 topThirdPosition;
    /// <summary>
    /// Looping particle systems kept so CoOnClosing can turn off their looping after the window
    /// closes; CoSpecialWin fills it per tier.
    /// </summary>
    private List<ParticleSystem> systems = new List<ParticleSystem>();

    public SpecialWinWindow()
    {
        instance = this;
    }

    public void Init(SlotMachineInstructions.TotalWinData p_totalWinData, int p_tier)
    {
        totalWinData = p_totalWinData;

        tier = p_tier;
     
        // The duplicate is animated in place of the original, which stays hidden until OnClosed
        // re-enables it.
        GameObject duppedGameObject = Tools.DuplicateUIElement(WinBox.instance.gameObject);
        duppedGameObject.transform.parent = transform;
        Tools.ChangeLayer(duppedGameObject, "Camera3", true);
        winBoxCopy = duppedGameObject.GetComponent<WinBox>();

        WinBox.instance.gameObject.SetActive(false);
    }

    public void Skip()
    {
        // Skip jumps straight to the end state the coroutine would reach: full coin total, special
        // background at full alpha, box at its final place and 1.5 scale, and collect shown.
        if (coRoutine != null)
        {
            StopCoroutine(coRoutine);
        }

        collectButton.SetActive(true);
        skipButton.SetActive(false);


        winBoxCopy.outcomeValueText.text = Tools.FormatCurrency(totalWinData.coins, true, false);

        // Pending tweens are cancelled first so they cannot overwrite the final values set here.
        LeanTween.cancel(winBoxCopy.BackgroundNormal.gameObject);
        winBoxCopy.BackgroundNormal.gameObject.SetActive(false);

        LeanTween.cancel(winBoxCopy.BackgroundSpecial.gameObject);
        winBoxCopy.BackgroundSpecial.gameObject.SetActive(true);

        LeanTween.cancel(winBoxCopy.gameObject);
        // bottomThirdPosition is only computed inside CoSpecialWin; before that it is still the
        // zero vector.
        winBoxCopy.gameObject.transform.position = bottomThirdPosition;
        winBoxCopy.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

        Color color = winBoxCopy.BackgroundSpecial.color;
        color.a = 1f;
        winBoxCopy.BackgroundSpecial.color = color;

        collectButton.SetActive(true);
        skipButton.SetActive(false);

        if (winEffectTitle != null)
        {
            winEffectTitle.Skip();
        }
    }

    public override void Awake()
    {
        base.Awake();

        openingEvent += OnOpening;
        openedEvent += OnOpened;
        closedEvent += OnClosed;

        closingEvent += OnClosing;
    }

    public void OnOpening(GenericWindow p_window)
    {
        // Only skip is offered while the celebration plays; collect appears when it ends or is
        // skipped.
        collectButton.SetActive(false);
        skipButton.SetActive(true);
    }

    public void OnOpened(GenericWindow p_window)
    {
        // A window opened without Init keeps tier at -1 and plays no celebration.
        if (tier >= 0)
        {
            coRoutine = StartCoroutine(CoSpecialWin(totalWinData.coins, tier));
        }

    }

    public void OnClosing(GenericWindow p_window)
    {
        // Stopping the coroutine first keeps it from spawning effects or re-enabling buttons
        // during the close.
        if (coRoutine != null)
        {
            StopCoroutine(coRoutine);
        }
        coRoutine = null;

        EffectsManager.instance.Clear();
        CoinsAnimatorManager.instance.AnimateCoins(collectButton.transform.position, 20);
        // The delayed cleanup runs on CoinsAnimatorManager rather than on this window, so it does
        // not depend on this window staying active while it closes.
        CoinsAnimatorManager.instance.StartCoroutine(CoOnClosing(p_window));
    }

    private IEnumerator CoOnClosing(GenericWindow p_window)
    {

        // After two seconds the account data's lockDataChangedEvent flag is cleared and the kept
        // falling systems stop looping; the list is then emptied for the next win.
        yield return new WaitForSeconds(2f);

        AccountManager.main.accountData.lockDataChangedEvent = false;

        foreach (var system in systems)
        {
            Tools.SetParticleSystemLoop(system, false, true);
        }

        systems.Clear();
    }

    public void OnClosed(GenericWindow p_window)
    {
        // The title shrinks to zero over half a second before it is destroyed; its field is
        // cleared only in that completion callback.
        if (winEffectTitle)
        {
            LeanTween.scale(winEffectTitle.gameObject, Vector3.zero, .5f)
              .setEase(LeanTweenType.easeInSine)
              .setOnComplete(() =>
              {
                  DestroyImmediate(winEffectTitle.gameObject);
                  winEffectTitle = null;
              });
        }

        // Restores the live WinBox with a blast, destroys the copy, and resets tier and data so a
        // later Open without Init plays nothing.
        WinBox.instance.gameObject.SetActive(true);
        WinBox.instance.blastParticlSystem.Play(true);
        DestroyImmediate(winBoxCopy.gameObject);
        tier = -1;
        totalWinData = null;
    }

    private IEnumerator CoSpecialWin(long p_coins, int p_tier)
    {
        // The tier indexes winEffectTitlesPrefabs, so it must lie within that list.
        winEffectTitle = EffectsManager.instance.InstantiateWinTitle(EffectsManager.instance.winEffectTitlesPrefabs[p_tier]);

        float animationTime = .5f;

        // Both anchors are horizontally centred, at two fifths and three fifths of the screen
        // height with integer division: on a 1080x1920 screen 1920/5 = 384, so the box goes to y
        // 768 and the title to y 1152 pixels.
        bottomThirdPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, (Screen.height / 5) * 2, Camera.main.nearClipPlane));
        // The live WinBox's z replaces the near-plane depth, so the copy stays in the original's
        // depth plane.
        bottomThirdPosition.z = WinBox.instance.transform.position.z;

        topThirdPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, (Screen.height / 5) * 3, Camera.main.nearClipPlane));
        topThirdPosition.z = WinBox.instance.transform.position.z;

        LTDescr desc = LeanTween.move(winBoxCopy.gameObject, bottomThirdPosition, animationTime).setEase(LeanTweenType.easeOutSine);
        LeanTween.scale(winBoxCopy.gameObject, new Vector3(1.5f, 1.5f, 1.5f), animationTime).setEase(LeanTweenType.easeOutSine);

        winEffectTitle.transform.position = topThirdPosition;
        winEffectTitle.Play();

        string layerName = "UI";

        // Effects grow with the tier: 0 and 1 spawn the same set, 2 adds two golden fireworks, 3
        // adds falling bills and confetti, and 5 and 6 add god rays; a tier above 6 spawns no
        // particles. Only the falling coins and bills are kept in systems.
        switch (p_tier)
        {
            case 0:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 20, true, true, layerName));


                break;
            case 1:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 20, true, true, layerName));

                break;
            case 2:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireWorksGoldenPrefab, 2, false, true, layerName);
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 20, true, true, layerName));

                break;
            case 3:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireWorksGoldenPrefab, 4, false, true, layerName);

                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 20, true, true, layerName));
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingBillsPrefab, 20, true, true, layerName));

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiRightPrefab, 20, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiLeftPrefab, 20, false, true, layerName);

                break;
            case 4:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireWorksGoldenPrefab, 6, false, true, layerName);

                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 30, true, true, layerName));
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingBillsPrefab, 30, true, true, layerName));

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiRightPrefab, 30, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiLeftPrefab, 30, false, true, layerName);
                break;
            case 5:

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireWorksGoldenPrefab, 8, false, true, layerName);

                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 40, true, true, layerName));
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingBillsPrefab, 40, true, true, layerName));

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiRightPrefab, 40, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiLeftPrefab, 40, false, true, layerName);

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.godRaysPrefab, 1, false, true, layerName);
                break;
            case 6:
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireSticksPrefab, 1, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fireWorksGoldenPrefab, 10, false, true, layerName);

                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingCoinsPrefab, 60, true, true, layerName));
                systems.Add(EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.fallingBillsPrefab, 60, true, true, layerName));

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiRightPrefab, 60, false, true, layerName);
                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.confettiLeftPrefab, 60, false, true, layerName);

                EffectsManager.instance.InstantiateParticleSystem(EffectsManager.instance.godRaysPrefab, 1, false, true, layerName);
                break;
        }

        // The box reaches its spot after 0.5 s; one second in, the normal background fades out
        // while the special one fades in, both over half a second.
        yield return new WaitForSeconds(1);


        LeanTween.value(winBoxCopy.BackgroundNormal.gameObject, 1f, 0f, 0.5f).setOnUpdate((float p_value) =>
        {

            Color color = winBoxCopy.BackgroundNormal.color;
            color.a = p_value;
            winBoxCopy.BackgroundNormal.color = color;
        });

        


        LeanTween.value(winBoxCopy.BackgroundSpecial.gameObject, 0f, 1f, 0.5f).setOnUpdate((float p_value) =>
        {

            Color color = winBoxCopy.BackgroundSpecial.color;
            color.a = p_value;
            winBoxCopy.BackgroundSpecial.color = color;
        });


       
        

        // The count-up runs from 0 to the coin total over three seconds with an ease-out curve,
        // starting after openTweenTime; each update shows the value cast to int.
        LeanTween.value(winBoxCopy.gameObject, 0, p_coins, 3f)
                         .setEase(LeanTweenType.easeOutSine)
                         .setDelay(openTweenTime)
                         .setOnUpdate((float value) =>
                         {
                             winBoxCopy.outcomeValueText.text = Tools.FormatCurrency((int)value, true, false);
                         })
                         .setOnComplete(() =>
                         {
                             collectButton.SetActive(true);
                             skipButton.SetActive(false);

                         });

        winBoxCopy.blastParticlSystem.Play(true);


        // Collect is shown two seconds after the count-up starts, which can be before the
        // three-second count ends; the tween's completion sets the same button state.
        yield return new WaitForSeconds(2);

        collectButton.SetActive(true);
        skipButton.SetActive(false);

    }


}
