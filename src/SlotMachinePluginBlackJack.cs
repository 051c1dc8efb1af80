/*
 * Shows a blackjack-style score for the cards in the top row of the reels. Init subscribes to the
 * machine's init and spin events. On init it finds the CardsScoreText object, counts once, and
 * from then on recounts each time an instruction named "ReelStops" completes. Each spin blanks the
 * score. When no such text exists, nothing is counted.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SlotMachinePluginBlackJack : SlotMachinePluginBase
{
    private Transform cardsScoreTextTransform;
    private TextMeshPro cardsScoreText;
    /// <summary>
    /// Values for non-ace card names. Aces are counted separately, and any other name throws
    /// KeyNotFoundException when looked up in CountCards.
    /// </summary>
    private Dictionary<string, int> cardConversionTable;

    public SlotMachinePluginBlackJack()
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>();
        dictionary.Add("C2", 2);
        dictionary.Add("C3", 3);
        dictionary.Add("C4", 4);
        dictionary.Add("C5", 5);
        dictionary.Add("C6", 6);
        dictionary.Add("C7", 7);
        dictionary.Add("C8", 8);
        dictionary.Add("C9", 9);
        dictionary.Add("T", 10);
        dictionary.Add("J", 10);
        dictionary.Add("Q", 10);
        dictionary.Add("K", 10);
        cardConversionTable = dictionary;
    }

    public override void Init(SlotMachine p_slotMachine)
    {
        base.Init(p_slotMachine);
        p_slotMachine.initCompleteEvent += new SlotMachine.SlotMachineEventHandler(OnSlotMachineInit);
        p_slotMachine.spinEvent += new SlotMachine.SlotMachineSpinEventHandler(OnSpin);
    }

    public void Update()
    {
    }

    /// <summary>
    /// Blanks the score while the reels spin so an old total is not shown against new cards.
    /// </summary>
    public void OnSpin(SlotMachine p_slotMachine, SlotMachine.SpinConfig p_spinConfig)
    {
        if (cardsScoreText != null)
        {
            cardsScoreText.text = string.Empty;
        }
    }

    public void CountCards()
    {
        if (cardsScoreText != null)
        {
            int num = 0;
            int num2 = 0;
            foreach (SlotMachineReel reel in slotMachine.reels)
            {
                // Only the symbol at grid index 0 is read, so each reel contributes one card.
                SlotMachineSymbol symbolByGridIndex = reel.GetSymbolByGridIndex(0);
                if (symbolByGridIndex.symbolName == "A")
                {
                    num++;
                }
                else
                {
                    num2 += cardConversionTable[symbolByGridIndex.symbolName];
                }
            }
            // Each ace counts 1, and one of them 11 where the total stays at or under 21; for
            // example 9 plus two aces gives 9+11+1=21, 10 plus two aces gives 12.
            num2 += num;
            // Example: 5 plus one ace is 6, and 6 + 10 ≤ 21, so the soft total is 16.
            if (num > 0 && num2 + 10 <= 21)
            {
                num2 += 10;
            }
            cardsScoreText.text = num2.ToString();
        }
    }

    public void OnSlotMachineInit(SlotMachine p_slotMachine)
    {
        cardsScoreTextTransform = p_slotMachine.transform.FindDeepBreadthFirst("CardsScoreText");
        if (cardsScoreTextTransform != null)
        {
            cardsScoreText = cardsScoreTextTransform.GetComponent<TextMeshPro>();
        }
        CountCards();
        // The recount subscription is made only once the machine has initialised.
        p_slotMachine.instructionsManager.instructionCompleteEvent += new GameInstructionsManager.InstructionManagerInstructionEventHandler(OnInstructionComplete);
    }

    private void OnInstructionComplete(GameInstructionsManager p_instructionsManager, SlotMachineInstructions.IInstruction p_instruction)
    {
        if (p_instruction.name == "ReelStops")
        {
            CountCards();
        }
    }
}
