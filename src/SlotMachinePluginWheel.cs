/*
 * Writes a currency amount onto each reel symbol's text label: the current bet times entry 3 of
 * that symbol's paytable. The labels refresh once when the slot machine finishes initializing and
 * again whenever the game bar raises its bet-changed event. OnBetChanged walks every pooled symbol
 * and hands each one to OnSymbolSpawned, which does the per-symbol update.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PathologicalGames;

public class SlotMachinePluginWheel : SlotMachinePluginBase
{
    public override void Init(SlotMachine p_slotMachine)
    {
        base.Init(p_slotMachine);

        p_slotMachine.initCompleteEvent += OnSlotMachineInit;
    }

    /// <summary>
    /// Both spawned and despawned pool instances are updated, so pooled symbols that reappear later
    /// already show the current bet's value.
    /// </summary>
    private void OnBetChanged(GameBarWindow p_gameBarWindow)
    {
        foreach (SlotMachineReel reel in slotMachine.reels)
        {
            foreach (KeyValuePair<string, PrefabPool> pool in reel.assetsManager.GetSpawnPool().prefabPools)
            {
                List<Transform> prefabs = new List<Transform>();
                prefabs.AddRange(pool.Value.spawned);
                prefabs.AddRange(pool.Value.despawned);
                foreach (Transform prefab in prefabs)
                {
                    SlotMachineSymbol symbol = prefab.GetComponent<SlotMachineSymbol>();
                    if (symbol != null)
                    {
                        OnSymbolSpawned(reel, symbol);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The labels are filled immediately, passing null because OnBetChanged never reads its
    /// argument, and are then refreshed on each bet change.
    /// </summary>
    public void OnSlotMachineInit(SlotMachine p_slotMachine)
    {
        OnBetChanged(null);
        GameBarWindow.instance.betChangedEvent += OnBetChanged;
    }

    public void OnSymbolSpawned(SlotMachineReel p_reel, SlotMachineSymbol p_symbol)
    {
        if (p_symbol.symbolName == "WL")
        {
            return;
        }

        // The search includes inactive children. Example: a bet of 100 and a paytable[3] of 2.5
        // give 250. The cast to long drops any fraction, so a bet of 3 with a value of 0.5 writes
        // 1.
        TextMeshPro textMeshPro = p_symbol.transform.GetComponentInChildren<TextMeshPro>(true);
        if (textMeshPro != null)
        {
            for (int i = 0; i < slotMachine.gameData.symbols.Count; i++)
            {
                if (p_symbol.symbolName == slotMachine.gameData.symbols[i].id)
                {
                    // If several symbol entries share this id, the last match's value is the one
                    // left on the label.
                    textMeshPro.text = Tools.FormatCurrency((long)((GameBarWindow.instance.currentBet) * slotMachine.gameData.symbols[i].paytable[3]), true, true);
                }
            }
        }
    }
}
