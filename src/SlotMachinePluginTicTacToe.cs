/*
 * Lets the player pick X or O, then turns placeholder reel symbols into those marks. After the
 * slot machine finishes initializing, OnSlotMachineInit finds the toggle and popup objects by name
 * and hooks each reel's symbol-spawn event. It then restores the saved choice from PlayerPrefs,
 * rewrites the symbols already on the reels, and shows the popup while the machine is paused.
 * Update handles clicks when no spin is running: the toggle switches sides at any time, while the
 * popup takes one pick and then shrinks away and unpauses. OnSymbolSpawned swaps each "P" symbol
 * for the player's mark and each "C" for the other one, so playerSymbol must be set before any
 * symbols are rewritten.
 */
using System.Collections;
using UnityEngine;

public class SlotMachinePluginTicTacToe : SlotMachinePluginBase
{
    public enum PlaySymbol
    {
        X,
        O
    }

    public PlaySymbol playerSymbol = PlaySymbol.X;

    /// <summary>
    /// This is always the opposite of playerSymbol, so the two marks never match and only
    /// playerSymbol needs storing.
    /// </summary>
    public PlaySymbol computerSymbol
    {
        get
        {
            return playerSymbol == PlaySymbol.X ? PlaySymbol.O : PlaySymbol.X;
        }
    }

    /// <summary>
    /// These scene references stay null until OnSlotMachineInit fills them. SetToX, SetToO and
    /// CoPopupPick use them directly, so none of those can run before init has completed.
    /// </summary>
    private Transform toggleX = null;
    private Transform toggleO = null;
    private Transform xOn = null;
    private Transform oOn = null;
    private Transform popupXOn = null;
    private Transform popupXOff = null;
    private Transform popupOOn = null;
    private Transform popupOOff = null;
    private Transform popupBackground = null;
    /// <summary>
    /// Full alpha marks the selected side's sprite, and 0.5 alpha dims the other side.
    /// </summary>
    private Color enabledColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    private Color disabledColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    /// <summary>
    /// This is set after the first popup pick so that later clicks on the popup do nothing. No code
    /// in this class sets it back to false.
    /// </summary>
    private bool popupDisabled = false;

    /// <summary>
    /// Init only registers the handler. All lookups and setup wait until initCompleteEvent fires.
    /// </summary>
    public override void Init(SlotMachine p_slotMachine)
    {
        base.Init(p_slotMachine);

        p_slotMachine.initCompleteEvent += OnSlotMachineInit;
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0) == true)
        {
            // Clicks are ignored while the state machine holds SPINNING, so the mark cannot change
            // during a spin.
            if (slotMachine.stateMachine.HasState(SlotMachine.State.SPINNING.ToString()) == false)
            {
                // The mouse's world point is raycast with a zero direction, which returns the 2D
                // collider lying under that point, if there is one.
                Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                RaycastHit2D hit2D = Physics2D.Raycast(mousePos, Vector2.zero);
                if (hit2D.collider != null)
                {
                    // The toggle shows only the active side, so clicking the visible X switches to
                    // O, and clicking the visible O switches to X.
                    if (hit2D.transform == toggleX)
                    {
                        SetToO();
                        AudioController.Play("GenericButton");
                    }
                    else if (hit2D.transform == toggleO)
                    {
                        SetToX();
                        AudioController.Play("GenericButton");
                    }
                    else if (hit2D.transform == popupXOff && popupDisabled == false)
                    {
                        SetToX();
                        StartCoroutine(CoPopupPick(PlaySymbol.X));
                        AudioController.Play("GenericButton");
                        popupDisabled = true;

                        popupXOff.gameObject.SetActive(false);
                        popupXOn.gameObject.SetActive(true);
                    }
                    else if (hit2D.transform == popupOOff && popupDisabled == false)
                    {
                        SetToO();
                        StartCoroutine(CoPopupPick(PlaySymbol.O));
                        AudioController.Play("GenericButton");
                        popupDisabled = true;

                        popupOOff.gameObject.SetActive(false);
                        popupOOn.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    private IEnumerator CoPopupPick(PlaySymbol p_symbol)
    {
        // There is a short pause before the popup starts shrinking.
        yield return new WaitForSeconds(0.2f);
        
        // The machine and the game bar stay locked until the 0.5 s scale-to-zero tween completes,
        // and are released only in its completion callback.
        LeanTween.scale(popupBackground.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
        {
            slotMachine.paused = false;
            GameBarWindow.instance.interactable = true;
        });
    }

    /// <summary>
    /// SetToO and SetToX mirror each other. Each shows one toggle, dims the other side's sprite,
    /// and saves the choice under the PlayerPrefs key that OnSlotMachineInit reads back.
    /// </summary>
    private void SetToO()
    {
        toggleX.gameObject.SetActive(false);
        toggleO.gameObject.SetActive(true);
        playerSymbol = PlaySymbol.O;
        SpriteRenderer xOnSpriteRenderer = xOn.GetComponent<SpriteRenderer>();
        xOnSpriteRenderer.color = disabledColor;

        SpriteRenderer oOnSpriteRenderer = oOn.GetComponent<SpriteRenderer>();
        oOnSpriteRenderer.color = enabledColor;

        PlayerPrefs.SetString("SlotMachinePluginCube.playerSymbol", PlaySymbol.O.ToString());
    }

    private void SetToX()
    {
        toggleX.gameObject.SetActive(true);
        toggleO.gameObject.SetActive(false);
        playerSymbol = PlaySymbol.X;
        SpriteRenderer xOnSpriteRenderer = xOn.GetComponent<SpriteRenderer>();
        xOnSpriteRenderer.color = enabledColor;

        SpriteRenderer oOnSpriteRenderer = oOn.GetComponent<SpriteRenderer>();
        oOnSpriteRenderer.color = disabledColor;

        PlayerPrefs.SetString("SlotMachinePluginCube.playerSymbol", PlaySymbol.X.ToString());
    }

    public void OnSlotMachineInit(SlotMachine p_slotMachine)
    {
        toggleX = p_slotMachine.transform.FindDeepBreadthFirst("Toggle_X");
        toggleO = p_slotMachine.transform.FindDeepBreadthFirst("Toggle_O");
        xOn = p_slotMachine.transform.FindDeepBreadthFirst("X_On");
        oOn = p_slotMachine.transform.FindDeepBreadthFirst("O_On");
        popupBackground = p_slotMachine.transform.FindDeepBreadthFirst("PopupBackground");
        // Each popup pair starts with Off visible and On hidden, so the popup opens with nothing
        // picked.
        popupOOn = p_slotMachine.transform.FindDeepBreadthFirst("PopupO_On");
        popupOOn.gameObject.SetActive(false);
        popupOOff = p_slotMachine.transform.FindDeepBreadthFirst("PopupO_Off");
        popupOOff.gameObject.SetActive(true);
        popupXOn = p_slotMachine.transform.FindDeepBreadthFirst("PopupX_On");
        popupXOn.gameObject.SetActive(false);
        popupXOff = p_slotMachine.transform.FindDeepBreadthFirst("PopupX_Off");
        popupXOff.gameObject.SetActive(true);

        // The handler is hooked first so that symbols spawned from now on are converted. The saved
        // mark is restored next, before existing symbols are rewritten, so they get the right
        // mark.
        foreach (SlotMachineReel reel in slotMachine.reels)
        {
            reel.symbolSpawnedEvent += OnSymbolSpawned;
        }
        // A missing key defaults to X. Any stored value other than "X" selects O.
        if (PlayerPrefs.GetString("SlotMachinePluginCube.playerSymbol", PlaySymbol.X.ToString()) == PlaySymbol.X.ToString())
        {
            SetToX();
        }
        else
        {
            SetToO();
        }
        //Reload all the current symbols in the scene (over a copy, as each swap replaces a list entry)...
        foreach (SlotMachineReel reel in slotMachine.reels)
        {
            foreach (SlotMachineSymbol symbol in reel.displayReel.ToArray())
            {
                OnSymbolSpawned(reel, symbol);
            }
        }

        // The popup is shown on every init, whatever the saved choice, and only CoPopupPick hides
        // it again.
        popupBackground.gameObject.SetActive(true);
        //Pause the game until they make their choice
        slotMachine.paused = true;
        GameBarWindow.instance.interactable = false;

        // Entry 3 of the paytable is set to 1.0 for every symbol whose id is "P". The game bar's
        // bet-changed event is then raised.
        foreach (GameData.SymbolData symbolData in slotMachine.gameData.symbols)
        {
            if (symbolData.id == "P")
            {
                symbolData.paytable[3] = 1.0;
            }
        }

        GameBarWindow.instance.RaiseBetChangedEvent();
    }

    /// <summary>
    /// "P" becomes the player's mark and "C" becomes the computer's, while any other name is left
    /// alone. The new symbol is spawned from the same assets manager onto the same reel and put in
    /// the old symbol's place. The old object is then despawned with no delay.
    /// </summary>
    public void OnSymbolSpawned(SlotMachineReel p_reel, SlotMachineSymbol p_symbol)
    {
        SlotMachineSymbol symbol = null;
        if (p_symbol.symbolName == "P")
        {
            symbol = SlotMachineSymbol.Spawn(playerSymbol.ToString(), p_reel.assetsManager.bundleName, p_reel.assetsManager, slotMachine, p_symbol.reel);
        }
        else if (p_symbol.symbolName == "C")
        {
            symbol = SlotMachineSymbol.Spawn(computerSymbol.ToString(), p_reel.assetsManager.bundleName, p_reel.assetsManager, slotMachine, p_symbol.reel);
        }

        if (symbol != null)
        {
            p_symbol.reel.ReplaceSymbol(p_symbol, symbol);
            p_symbol.assetsManager.Despawn(p_symbol.gameObject, 0.0f);
        }
    }

    public void OnToggle(bool p_value)
    {
        playerSymbol = p_value == true ? PlaySymbol.X : PlaySymbol.O;
        playerSymbol = p_value == true ? PlaySymbol.O : PlaySymbol.X;
    }
}
