/*
 * Accumulates time on occupied hiding holders that a SenseSight can see. Setup seeds the set with
 * holders that have an escapee and subscribes to each holder's state change, which only queues an
 * add or a remove. ManualUpdate first adds deltaTime to every visible occupied holder and then
 * applies the queued changes, so the set is not modified while it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoweredLight : MonoBehaviour
{
    [SerializeField]
    private SenseSight sight;

    private HashSet<HidableEscapeeHolder> hidableEscapeeHolders = new HashSet<HidableEscapeeHolder>();

    private List<HidableEscapeeHolder> shouldAdd = new List<HidableEscapeeHolder>();
    private List<HidableEscapeeHolder> shouldRemove = new List<HidableEscapeeHolder>();

    public void Setup(List<HidableEscapeeHolder> holders)
    {
        hidableEscapeeHolders = new HashSet<HidableEscapeeHolder>(holders.Where((holder) => holder.HasEscapee));

        // 状態の監視を登録
        foreach (var holder in holders)
        {
            var capturedHolder = holder;

            capturedHolder.onStateChanged += () =>
            {
                // Removing the holder from the opposite queue first lets the latest change win. A
                // holder occupied and then emptied in one frame ends up with only a removal
                // queued.
                if (capturedHolder.HasEscapee)
                {
                    // 逃亡者がいるなら、登録予定に追加
                    shouldRemove.Remove(capturedHolder);
                    shouldAdd.Add(capturedHolder);
                }
                else
                {
                    // いないなら、削除予定に追加
                    shouldAdd.Remove(capturedHolder);
                    shouldRemove.Add(capturedHolder);
                }
            };
        }
    }

    public void ManualUpdate(float deltaTime)
    {
        if (hidableEscapeeHolders is null)
        {
            return;
        }

        // 所有しているホルダーの時間を増加
        foreach (var hidableEscapeeHolder in hidableEscapeeHolders)
        {
            // Holders emptied this frame stay in the set until the end of this call, so this check
            // keeps them from gaining time.
            if (!hidableEscapeeHolder.HasEscapee)
            {
                continue;
            }

            if (sight.CanSee(hidableEscapeeHolder.hidingPoint, false))
            {
                hidableEscapeeHolder.AddTime(deltaTime);
            }
        }

        // 実際の登録の追加・解除
        if (shouldAdd.Count > 0)
        {
            // Adding a holder already present, or removing one that is absent, has no effect on a
            // HashSet. Adds are applied before removes.
            foreach (var holder in shouldAdd)
            {
                hidableEscapeeHolders.Add(holder);
            }
            shouldAdd.Clear();
        }

        if (shouldRemove.Count > 0)
        {
            foreach (var holder in shouldRemove)
            {
                hidableEscapeeHolders.Remove(holder);
            }
            shouldRemove.Clear();
        }
    }
}
