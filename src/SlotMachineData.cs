/// <summary>
/// Per-machine data the SlotMachine keeps aside; it holds nothing yet.
/// </summary>
public class SlotMachineData
{
}
