/*
 * Base for slot machine add-ons: Init stores the machine for subclasses.
 */
using UnityEngine;

public class SlotMachinePluginBase : MonoBehaviour
{
    public SlotMachine slotMachine;

    public SlotMachinePluginBase()
    {
    }

    public virtual void Init(SlotMachine p_slotMachine)
    {
        slotMachine = p_slotMachine;
    }
}
