/*
 * Counts the nails the player carries and pushes the count to the GameUI singleton on each change.
 * GetItem accepts only nails and returns false for other idents, which tells the caller to leave
 * the item where it is. UseNail also passes the position to the MainGameSystem found in Start.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    private MainGameSystem mainGameSystem = default;

    private int numNail = 0;
    public int NumNail => numNail;

    void Start()
    {
        mainGameSystem = FindObjectOfType<MainGameSystem>();
    }

    public bool GetItem(Item.Ident ident)
    {
        switch(ident)
        {
            case Item.Ident.Nail:{
                numNail++;
                SingletonExisting<GameUI>.Instance.SetNumNail(numNail);
                return true;
            }
            default:{}break;
        }
        return false;
    }

    public bool HasAnyNail() { return numNail > 0; }

    public bool UseNail(Vector3 position)
    {
        // Refuses at zero so the count never goes negative. SubtractNail does the same, but
        // without notifying the game system.
        if(numNail == 0) { return false; }
        numNail--;
        SingletonExisting<GameUI>.Instance.SetNumNail(numNail);
        mainGameSystem.CallMeOnFigureNailed(position);
        return true;
    }

    public void SubtractNail() {
        if(numNail == 0) { return; }
        numNail--;
        SingletonExisting<GameUI>.Instance.SetNumNail(numNail);
    }
}
